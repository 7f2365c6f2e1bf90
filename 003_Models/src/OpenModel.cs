/*
 * Copies an existing IFC file to a new name and folder, then hands later components a wrapper that
 * points at the copy. SolveInstance reads four text inputs. It stops with an error if the source
 * file or target folder is missing, if the copy would land on the source path, or if the editor
 * text does not split into exactly three parts. It then opens the source with xbim under
 * credentials built from the editor parts, saves it as IFC under the new path, and outputs an
 * IfcBIM holding that path and those credentials.
 */
using System;
using System.Drawing;
using System.IO;

using IfcBIMmodel;

using Xbim.Ifc;
using Grasshopper.Kernel;

namespace Models
{
    public class OpenModel : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the OpenModel class.
        /// </summary>
        public OpenModel()
          : base("Open", "Open an IFC Model", "Open an existing IfcBuilding or IfcBridge model", "MatchFEM", "01 MatchModels")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("File Path", "FP", "Path of the existing IfcBuilding or IfcBridge model", GH_ParamAccess.item);
            pManager.AddTextParameter("NewFileName", "NFN", "New file name", GH_ParamAccess.item);
            pManager.AddTextParameter("NewFilePath", "NFP", "Path to save the new model", GH_ParamAccess.item);
            // The text is split on commas into exactly three parts, so an organisation name that
            // contains a comma is rejected.
            pManager.AddTextParameter("Editor", "E", "Editors info (name,last name,organization)", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // The output carries only a file path and credentials; downstream components such as
            // Site reopen the file from that path.
            pManager.AddGenericParameter("IfcBIM", "IfcB", "IfcBIM model", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            #region Set default input parameters
            string openExisting = null;
            string newName = "FileName";
            string newPath = "FilePath";
            string editor = null;
            #endregion

            #region Get input values
            // Any input without data ends the solve with no output, so the defaults set above are
            // replaced or never used.
            if (!DA.GetData("File Path", ref openExisting)) return;
            if (!DA.GetData("NewFileName", ref newName)) return;
            if (!DA.GetData("NewFilePath", ref newPath)) return;
            if (!DA.GetData("Editor", ref editor)) return;
            #endregion

            #region Verifications
            if (!File.Exists(openExisting))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The file does not exist");
                return;
            }
            if (!Directory.Exists(newPath))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The path does not exist");
                return;
            }

            // Example: folder C:\models and name copy give C:\models\copy, which is compared as
            // C:\models\copy.ifc with the source path by plain string equality.
            string correctPath = Path.Combine(newPath, newName);
            if ((correctPath + ".ifc") == openExisting)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "New file name and path is the same as the existing file");
                return;
            }

            // Example: "Given, Family, Org" splits into three parts, which are trimmed into given
            // name, family name and organisation.
            string[] editorVal = editor.Split(',');
            string editorName;
            string editorFamilyName;
            string editorOrg;

            if (editorVal.Length == 3)
            {
                editorName = editorVal[0].Trim();
                editorFamilyName = editorVal[1].Trim();
                editorOrg = editorVal[2].Trim();

            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Editor info is not in the correct format, please read input description");
                return;
            }

            #endregion

            // Only the editor fields come from the input; the application fields are fixed values.
            var editorInfo = new XbimEditorCredentials
            {
                ApplicationDevelopersName = "Alex Example",
                ApplicationFullName = "MatchFEM",
                ApplicationIdentifier = "MatchFEM",
                ApplicationVersion = "1.0",
                EditorsFamilyName = editorFamilyName,
                EditorsGivenName = editorName,
                EditorsOrganisationName = editorOrg
            };

            // The store is disposed when the block ends, after the copy has been written and the
            // output set.
            using (var bridge = IfcStore.Open(openExisting, editorInfo))
            {
                bridge.SaveAs(correctPath, Xbim.IO.StorageType.Ifc);

                // The wrapper is built with .ifc appended, the name the saved copy is expected to
                // carry.
                IfcBIM ifcBIM = new IfcBIM(correctPath + ".ifc", editorInfo);

                // Set output
                DA.SetData(0, ifcBIM);
            }
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Models.Properties.Resources.open;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Grasshopper uses this id to match components in saved definitions to this class.
            get { return new Guid("2FBFF429-CD86-4FEF-AA77-42D5688ABAF8"); }
        }
    }


}
