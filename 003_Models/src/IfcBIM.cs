using Xbim.Ifc;

namespace IfcBIMmodel
{
    /// <summary>
    /// The model the Models components pass on: the path of its saved IFC file and the editor's
    /// credentials, under which the next component reopens and edits it.
    /// </summary>
    public class IfcBIM
    {
        public IfcBIM(string path, XbimEditorCredentials credentials)
        {
            Path = path;
            this.credentials = credentials;
        }

        public string Path { get; set; }
        public XbimEditorCredentials credentials { get; set; }
    }
}
