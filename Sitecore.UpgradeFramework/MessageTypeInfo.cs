namespace Sitecore.UpgradeFramework
{
    /// <summary>
    /// One message group of an installation's entries: the group, its description and how many entries it holds.
    /// </summary>
    public class MessageTypeInfo
    {
        public int MessageCount { get; set; }

        public string MessageType { get; set; }

        public string MessageTypeDescription { get; set; }
    }
}
