/// <summary>
/// The PropagationOwnership option set type defines the Ownership of propagated items during run-time execution of a workflow.
/// </summary>
[System.Runtime.Serialization.DataContractAttribute(Name="PropagationOwnershipOptions", Namespace="http://schemas.microsoft.com/crm/2011/Contracts")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
public enum PropagationOwnershipOptions {
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    None = 0,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    Caller = 1,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    ListMemberOwner = 2,
}

/// <summary>
/// The RibbonLocationFilters option set type defines the type of ribbon element with optional ribbon metadata to return.
/// </summary>
[System.FlagsAttribute()]
[System.Runtime.Serialization.DataContractAttribute(Name="RibbonLocationFilters", Namespace="http://schemas.microsoft.com/crm/2011/Contracts")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
public enum RibbonLocationFilters {
    
    [System.Runtime.Serialization.EnumMemberAttribute(Value="Form")]
    Form = 1,
    
    [System.Runtime.Serialization.EnumMemberAttribute(Value="HomepageGrid")]
    HomepageGrid = 2,
    
    [System.Runtime.Serialization.EnumMemberAttribute(Value="SubGrid")]
    SubGrid = 4,
    
    Default = 7,
    
    All = 7,
}

/// <summary>
/// The Rollup Type option set type defines the depth of calculation for the Rollup fields attribute type.
/// </summary>
[System.Runtime.Serialization.DataContractAttribute(Name="RollupType", Namespace="http://schemas.microsoft.com/crm/2011/Contracts")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
public enum RollupType {
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    None = 0,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    Related = 1,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    Extended = 2,
}

/// <summary>
/// The SubCode option set defines subcodes used for appointment resource transitions.
/// </summary>
[System.Runtime.Serialization.DataContractAttribute(Name="SubCode", Namespace="http://schemas.microsoft.com/crm/2011/Contracts")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
public enum SubCode {
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    Unspecified = 0,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    Schedulable = 1,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    Committed = 2,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    Uncommitted = 3,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    Break = 4,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    Holiday = 5,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    Vacation = 6,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    Appointment = 7,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    ResourceStartTime = 8,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    ResourceServiceRestriction = 9,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    ResourceCapacity = 10,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    ServiceRestriction = 11,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    ServiceCost = 12,
}

/// <summary>
/// The sync action option set type.
/// </summary>
[System.Runtime.Serialization.DataContractAttribute(Name="SyncAction", Namespace="http://schemas.microsoft.com/crm/2011/Contracts")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
public enum SyncAction {
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    None = 0,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    Insert = 1,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    Delete = 2,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    Update = 3,
}

/// <summary>
/// Determines the access level of the field.
/// </summary>
[System.Runtime.Serialization.DataContractAttribute(Name="TargetFieldType", Namespace="http://schemas.microsoft.com/crm/2011/Contracts")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
public enum TargetFieldType {
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    All = 0,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    ValidForCreate = 1,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    ValidForUpdate = 2,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    ValidForRead = 3,
}

/// <summary>
/// The TimeCode option set type defines codes used to determine the transition status of a resource in F &amp; O.
/// </summary>
[System.Runtime.Serialization.DataContractAttribute(Name="TimeCode", Namespace="http://schemas.microsoft.com/crm/2011/Contracts")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
public enum TimeCode {
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    Available = 0,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    Busy = 1,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    Unavailable = 2,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    Filter = 3,
}
