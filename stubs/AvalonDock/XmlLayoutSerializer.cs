// Stand-in for AvalonDock's XmlLayoutSerializer (Dirkster.AvalonDock, not served here): writes
// the DockingManager's panels (order, id, title, width) as XML and reads such XML back, putting
// the panels whose ContentId it lists in that order and at those widths.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace AvalonDock.Layout.Serialization
{
    public class XmlLayoutSerializer
    {
        public XmlLayoutSerializer(DockingManager manager)
        {
            Manager = manager;
        }

        public DockingManager Manager { get; }

        public void Serialize(XmlWriter writer)
        {
            var panel = new XElement("LayoutPanel", new XAttribute("Orientation", "Horizontal"));
            foreach (var (contentId, title, width) in Manager.GetPanels())
            {
                panel.Add(new XElement("LayoutAnchorable",
                    new XAttribute("ContentId", contentId ?? string.Empty),
                    new XAttribute("Title", title ?? string.Empty),
                    new XAttribute("DockWidth", width.ToString(CultureInfo.InvariantCulture))));
            }
            new XDocument(new XElement("LayoutRoot", panel)).Save(writer);
            writer.Flush();
        }

        public void Deserialize(XmlReader reader)
        {
            var layout = new List<(string, double)>();
            foreach (var anchorable in XDocument.Load(reader).Descendants("LayoutAnchorable"))
            {
                double.TryParse((string)anchorable.Attribute("DockWidth"), NumberStyles.Float, CultureInfo.InvariantCulture, out double width);
                layout.Add(((string)anchorable.Attribute("ContentId"), width));
            }
            Manager.ApplyLayout(layout);
        }
    }
}
