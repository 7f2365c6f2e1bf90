using Xbim.Ifc;

namespace IfcBIMmodel
{
    /// <summary>
    /// The structural analysis model the Structure components take and put out: the path of its
    /// saved IFC file and the editor's credentials, under which the next component reopens and
    /// edits it.
    /// </summary>
    public class IfcSA
    {
        public IfcSA(string path, XbimEditorCredentials credentials)
        {
            Path = path;
            Credentials = credentials;
        }

        public string Path { get; set; }
        public XbimEditorCredentials Credentials { get; set; }
    }
}
