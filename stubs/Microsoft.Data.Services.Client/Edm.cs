// Stands in for EdmLib 5 (Microsoft.Data.Edm), which the generated SPF/VMM proxies use to load their
// service model from the EDMX text they carry: the model keeps the parsed EDMX document.
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.Data.Edm
{
    public interface IEdmModel
    {
        XDocument Edmx { get; }
    }
}

namespace Microsoft.Data.Edm.Csdl
{
    public static class EdmxReader
    {
        public static IEdmModel Parse(XmlReader reader)
        {
            return new EdmxModel(XDocument.Load(reader));
        }

        private sealed class EdmxModel : IEdmModel
        {
            public EdmxModel(XDocument edmx)
            {
                Edmx = edmx;
            }

            public XDocument Edmx { get; private set; }
        }
    }
}
