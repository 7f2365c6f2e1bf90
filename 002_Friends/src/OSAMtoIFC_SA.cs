/*
 * Declares a Grasshopper component that takes an O-SAM file path, a file name and editor text, and
 * outputs an IFC structural analysis model with a text report of the conversion.
 */
using System;
using System.Linq;
using Grasshopper.Kernel;


namespace Friends
{
    public partial class OSAMtoIFC_SA : GH_Component
    {
        /// <summary>
        /// The base arguments are name, nickname, description, category and subcategory, which
        /// place the component on its toolbar tab.
        /// </summary>
        public OSAMtoIFC_SA() : base("O-SAM to IFC-SA", "O-SAM to IFC-SA", "Convert an O-SAM simulation to an IFC Structural Analysis model", "MatchFEM", "08 MatchFriends") { }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("O-SAMFilePath", "OFP", "O-SAM File Path", GH_ParamAccess.item);
            pManager.AddTextParameter("FileName", "FN", "Name of the File", GH_ParamAccess.item);
            // Editor details arrive as a single text item, described as name, last name and
            // organization.
            pManager.AddTextParameter("Editor", "E", "Editors info (name,last name,organization)", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // A generic parameter lets the model output carry any object type rather than a fixed
            // Grasshopper type.
            pManager.AddGenericParameter("IfcSA", "IfcSA", "IFC Structural Analysis model", GH_ParamAccess.item);
            pManager.AddTextParameter("Conversion Results", "CR", "Conversion results from O-SAM to IFC-SA", GH_ParamAccess.item);
        }
    }
}
