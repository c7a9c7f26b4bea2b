using System.Xml.Serialization;
using System.ComponentModel;

namespace DVBLinkFrontend
{
    /// <summary>
    /// Request for an object of the TV server's media tree. By default it asks for the object's
    /// children; a start position and a requested count of -1 are left out, so the server answers
    /// all of them.
    /// </summary>
    [XmlRoot(ElementName = "object_requester", IsNullable = false, Namespace = "http://www.tortetix.com")]
    public class ObjectRequester
    {
        /// <summary>
        /// Id of the tree's root, whose children are the sources.
        /// </summary>
        public static readonly string OBJECT_ROOT_ID = "";

        [XmlElement(ElementName = "object_id")]
        [DefaultValue("")]
        public string ObjectID { get; set; }

        [XmlElement(ElementName = "is_children_request")]
        [DefaultValue(true)]
        public bool IsChildrenRequest { get; set; }

        [XmlElement(ElementName = "start_position")]
        [DefaultValue(-1)]
        public int StartPosition { get; set; }

        [XmlElement(ElementName = "requested_count")]
        [DefaultValue(-1)]
        public int RequestedCount { get; set; }

        [XmlElement(ElementName = "server_address")]
        [DefaultValue("")]
        public string ServerAddress { get; set; }

        public ObjectRequester() : this(OBJECT_ROOT_ID, string.Empty) { }

        public ObjectRequester(string object_id, string server_address)
        {
            ObjectID = object_id;
            ServerAddress = server_address;
            IsChildrenRequest = true;
            StartPosition = -1;
            RequestedCount = -1;
        }
    }

    /// <summary>
    /// Reply to an ObjectRequester: the containers and items found and their counts.
    /// </summary>
    [XmlRoot(ElementName = "object", IsNullable = false, Namespace = "http://www.tortetix.com")]
    public class Object<T>
    {
        [XmlArray("containers")]
        public ContainerList Containers { get; set; }

        [XmlArray("items")]
        public System.Collections.Generic.List<T> Items { get; set; }

        [XmlElement(ElementName = "actual_count")]
        public int ActualCount { get; set; }

        [XmlElement(ElementName = "total_count")]
        public int TotalCount { get; set; }
    }

    /// <summary>
    /// Asks the server to delete an object.
    /// </summary>
    [XmlRoot(ElementName = "object_remover", IsNullable = false, Namespace = "http://www.tortetix.com")]
    public class ObjectRemover
    {
        [XmlElement(ElementName = "object_id")]
        [DefaultValue("")]
        public string ObjectID { get; set; }

        public ObjectRemover() { }
        public ObjectRemover(string object_id) { ObjectID = object_id; }
    }

    /// <summary>
    /// Asks the server to stop a recording in progress.
    /// </summary>
    [XmlRoot(ElementName = "stop_recording", IsNullable = false, Namespace = "http://www.tortetix.com")]
    public class StopRecording
    {
        [XmlElement(ElementName = "object_id")]
        [DefaultValue("")]
        public string ObjectID { get; set; }

        public StopRecording() { }
        public StopRecording(string object_id) { ObjectID = object_id; }
    }
}
