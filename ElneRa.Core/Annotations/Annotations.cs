using System;

namespace ElneRa.Core.Annotations
{
    /// <summary>
    /// Flags enum; each named flag is a distinct bit so they can be combined.
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default is Access | Assign | InstantiatedWithFixedConstructorSignature, which is 7.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        /// <summary>Only entity marked with attribute considered used</summary>
        Access = 1,
        /// <summary>Indicates implicit assignment to a member</summary>
        Assign = 2,
        /// <summary>
        /// Indicates implicit instantiation of a type with fixed constructor signature. That means
        /// any unused constructor parameters won't be reported as such.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,
        /// <summary>
        /// A separate bit from the fixed-signature flag, so it is not part of Default.
        /// </summary>
        InstantiatedNoFixedConstructorSignature = 8
    }

    /// <summary>
    /// Flags enum describing what the marking applies to.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default equals Itself, which is 1.
        /// </summary>
        Default = Itself,
        Itself = 1,
        /// <summary>Members of entity marked with attribute are considered used</summary>
        Members = 2,
        /// <summary>
        /// WithMembers is Itself | Members, which is 3.
        /// </summary>
        WithMembers = Itself | Members
    }

    /// <summary>Specify how value of parameter of a function must be verified with <c>AssertionMethod</c>-marked methods.</summary>
    public enum AssertionConditionType
    {
        /// <summary>Specified value must be true</summary>
        IS_TRUE = 0,
        /// <summary>Specified value must be false</summary>
        IS_FALSE = 1,
        /// <summary>Specified value must be null</summary>
        IS_NULL = 2,
        /// <summary>Specified value must be not null</summary>
        IS_NOT_NULL = 3,
    }

    /// <summary>
    /// Specifies how method, constructor invocation or property access
    /// over collection type affects content of the collection.
    /// </summary>
    [Flags]
    public enum CollectionAccessType
    {
        /// <summary>Method does not use or modify content of the collection.</summary>
        None = 0,
        /// <summary>Method only reads content of the collection but does not modify it.</summary>
        Read = 1,
        /// <summary>Method can change content of the collection but does not add new elements.</summary>
        ModifyExistingContent = 2,
        /// <summary>Method can add new elements to the collection.</summary>
        UpdatedContent = ModifyExistingContent | 4
    }

}
