/*
 * Describes one event by its type, a name, path, template name, node type and tag for both source
 * and target, and untyped data.
 */
namespace Magma.NUI.Events
{
    public struct EventProperties
    {
        public EventType EventType;

        public string SourceName;
        public string SourcePath;
        public string SourceTemplateName;
        public NodeType SourceType;
        public string SourceTag;
        
        public string TargetName;
        public string TargetPath;
        public string TargetTemplateName;
        public NodeType TargetType;
        public string TargetTag;

        /// <summary>
        /// Any payload fits here; a struct stored in it is boxed and must be cast back to its exact
        /// type.
        /// </summary>
        public object Data;
    }
}
