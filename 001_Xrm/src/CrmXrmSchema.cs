/// <summary>
/// Specifies the rights of a specific principal to an entity.
/// </summary>
[System.Runtime.Serialization.DataContractAttribute(Name="AccessRights", Namespace="http://schemas.microsoft.com/crm/2011/Contracts")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.FlagsAttribute()]
public enum AccessRights : int {
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    None = 0,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    ReadAccess = 1,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    WriteAccess = 2,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    AppendAccess = 4,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    AppendToAccess = 16,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    CreateAccess = 32,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    DeleteAccess = 65536,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    ShareAccess = 262144,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    AssignAccess = 524288,
}

/// <summary>
/// Specifies how the associated menu of a relationship is displayed.
/// </summary>
[System.Runtime.Serialization.DataContractAttribute(Name="AssociatedMenuBehavior", Namespace="http://schemas.microsoft.com/xrm/2011/Metadata")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
public enum AssociatedMenuBehavior : int {
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    UseCollectionName = 0,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    UseLabel = 1,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    DoNotDisplay = 2,
}
