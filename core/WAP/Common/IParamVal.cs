/*
 * Describes one named parameter whose type and value are both held as strings.
 */
namespace SelbeLix.WAP.Common
{
    public interface IParamVal
    {
        string Name { get; set; }
        string Type { get; set; }
        string Value { get; set; }
    }
}
