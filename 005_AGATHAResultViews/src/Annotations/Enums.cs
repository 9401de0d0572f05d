using System;

namespace AGATHA_ResultViews.Annotations
{
    /// <summary> Determines the kind of the usage of annotated method / type / etc.</summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary> By default method is used when its containing type is used. </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        /// <summary> Indicates implicit access to a member. </summary>
        Access = 1,
        /// <summary> Indicates implicit assignment or initialization of a member. </summary>
        Assign = 2,
        /// <summary> Indicates implicit intialization of a type with fixed constructor signature
        /// (that is, implicit call of constructor with fixed parameter list, but other constructors
        /// are not marked implicitly as used). </summary>
        InstantiatedWithFixedConstructorSignature = 4,
        /// <summary> Indicates implicit initialization of a type. </summary>
        InstantiatedNoFixedConstructorSignature = 8
    }

    /// <summary>
    /// Bit flags saying what is treated as used implicitly: the annotated element, the members of
    /// its containing type, or both. WithMembers is Itself | Members, value 3. Values combine with
    /// bitwise OR and are tested with a mask or HasFlag.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default has the same value as Itself (1), so by default only the element itself counts
        /// as used, not its members. The two names compare equal, and ToString may return either
        /// one.
        /// </summary>
        Default = Itself,
        /// <summary> Target is used implicitly, when the annotated program element is used in a code </summary>
        Itself = 1,
        /// <summary> Target is used implicitly, when a member of containing type (class, struct, enum or interface) is used in a code</summary>
        Members = 2,
        /// <summary> Target members are used implicitly, when the annotated program element is used in a code
        /// any public methods and properties of the annotated class, when the indicated attribute is used on the class</summary>
        WithMembers = Itself | Members
    }

    /// <summary> Identifies inputs to Code Contract methods. </summary>
    public enum AssertionConditionType
    {
        /// <summary> Indicates that the marked parameter should be evaluated to true. </summary>
        IS_TRUE = 0,
        /// <summary> Indicates that the marked parameter should be evaluated to false. </summary>
        IS_FALSE = 1,
        /// <summary> Indicates that the marked parameter should be evaluated to null value. </summary>
        IS_NULL = 2,
        /// <summary> Indicates that the marked parameter should be evaluated to not null value. </summary>
        IS_NOT_NULL = 3,
    }

    /// <summary> Describes the type of <see cref="System.Collections.ICollection"/> access. </summary>
    [Flags]
    public enum CollectionAccessType
    {
        /// <summary> Method does not use collection content. </summary>
        None = 0,
        /// <summary> Method only reads collection content. </summary>
        Read = 1,
        /// <summary> Method can change collection content. </summary>
        ModifyExistingContent = 2,
        /// <summary> Method can change collection content and add new items. </summary>
        UpdatedContent = ModifyExistingContent | 4,
    }
}
