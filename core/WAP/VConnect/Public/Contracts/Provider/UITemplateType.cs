/*
 * Kinds of UI template: VM, network or operation, numbered in steps of ten.
 */
namespace SelbeLix.WAP.VConnect.Public.Contracts.Provider
{
    public enum UITemplateType
    {
        VMTemplate      =           0,
        NetworkTemplate =           10, 
        OperationTemplate =         20
    }
}
