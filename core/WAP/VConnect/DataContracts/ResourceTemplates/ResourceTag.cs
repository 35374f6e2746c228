/*
 * A name/value pair attached to a resource; the parameterless constructor leaves both null and the
 * other sets both.
 */
namespace SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates
{
    public class ResourceTag
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public ResourceTag()
        {

        }

        public ResourceTag(string name, string value)
        {
            Name = name;

            Value = value;
        }
    }
}
