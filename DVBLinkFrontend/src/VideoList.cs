/*
 * Deserializable "items" root element holding a list of Video elements.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace DVBLinkFrontend
{
    [XmlRootAttribute(ElementName = "items", Namespace = "http://www.tortetix.com", IsNullable = false)]
    public class VideoList: List<Video>
    {
    }
}
