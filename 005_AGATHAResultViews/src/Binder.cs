/*
 * Deserialization binder that swaps "Common" for "Graph" in type names and ignores the assembly
 * name.
 */
using System;
using System.Runtime.Serialization;

namespace AGATHA_ResultViews
{
	class Binder : SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)
		{
			typeName = typeName.Replace("Common", "Graph");
			return Type.GetType(typeName);
		}
	}
}
