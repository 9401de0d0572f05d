/*
 * Describes one per-sample field of a blob row: its name, 0-based order, CLR type and byte length,
 * plus an Offset that ReadHeader fills in afterwards.
 */
using System;

namespace DataAccess.Blob
{
	class BlobSubfield
	{
		public readonly Type FieldType;
		public readonly int FieldIndex;
		public readonly string Name;
		public readonly int Length;
		public int Offset;

		public BlobSubfield(string name, int fieldIndex, Type fieldType, int length)
		{
			Name = name;
			FieldIndex = fieldIndex;
			FieldType = fieldType;
			Length = length;
		}
	}
}
