/*
 * Adds a georeferenced IfcSite to an IFC file held by an upstream IfcBIM wrapper. SolveInstance
 * parses latitude and longitude text into four integer parts each (degrees, minutes, seconds,
 * millionths of a second) and rejects values whose degree part or elevation is out of range. It
 * then reopens the file from the wrapper's path and credentials, calls CreateSite inside one
 * transaction, commits and saves over the same file. CreateSite sets the site's angles, elevation
 * and placement, puts it alone under the project's aggregation, and places a bridge, road or
 * building beneath it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

using IfcBIMmodel;

using Grasshopper.Kernel;
using Rhino.Geometry;

using Xbim.Ifc;
using Xbim.Ifc4x3.GeometricConstraintResource;
using Xbim.Ifc4x3.GeometryResource;
using Xbim.Ifc4x3.Kernel;
using Xbim.Ifc4x3.MeasureResource;
using Xbim.Ifc4x3.ProductExtension;
using Xbim.Ifc4x3.RoadDomain;

namespace Models
{
    public class Site : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the Site class.
        /// </summary>
        public Site()
          : base("Site", "IfcSite", "Create an IfcSite for an IFC model for georeferencing the project", "MatchFEM", "01 MatchModels")
        {
        }

        // Input parameters
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Only the wrapper's Path and credentials are read; the file at that path is changed
            // and saved in place.
            pManager.AddGenericParameter("IfcBIM", "IfcB", "IfcBIM model", GH_ParamAccess.item);
            // This value becomes the IfcSite Name and is also sent to the second output.
            pManager.AddTextParameter("Name", "N", "Name of the material", GH_ParamAccess.item);
            pManager.AddTextParameter("Description", "D", "Description of the material", GH_ParamAccess.item);
            // Becomes the location of the site's placement and is returned unchanged as the third
            // output.
            pManager.AddPointParameter("LocalCoordinates", "LC", "Geometrical local placement relative to the project coordinates", GH_ParamAccess.item);
            // Must split on '.' into exactly four parts, each a whole number after trimming;
            // longitude follows the same rule.
            pManager.AddTextParameter("Latitude", "LT", "Latitud in WGS84 format: DD.MM.SS.SS (41.53.30.00)", GH_ParamAccess.item);
            pManager.AddTextParameter("Longitude", "LN", "Longitude in WGS84 format: DD.MM.SS.SS (-87.35.40.00)", GH_ParamAccess.item);
            // Stored as RefElevation; only values from -11000 to 8850 are accepted.
            pManager.AddNumberParameter("Elevation", "E", "Datum elevation relative to sea level", GH_ParamAccess.item);
        }

        // Output Parameters
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("IfcBIM", "IfcB", "IfcBIM model", GH_ParamAccess.item);
            pManager.AddTextParameter("Site", "S", "IfcSite name", GH_ParamAccess.item);
            pManager.AddPointParameter("Site Location", "SL", "Site local placement", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Set input variables by value
            IfcBIM model = null;
            string name = "SiteName";
            string description = "SiteDescription";
            Point3d point = new Point3d(0, 0, 0);
            string latitude = null;
            string longitude = null;
            double elevation = 0;

            // Get input variables
            if (!DA.GetData("IfcBIM", ref model)) return;
            // Any input without data ends the solve with no output, so the defaults above are
            // replaced or never used.
            if (!DA.GetData("Name", ref name)) return;
            if (!DA.GetData("Description", ref description)) return;
            if (!DA.GetData("LocalCoordinates", ref point)) return;
            if (!DA.GetData("Latitude", ref latitude)) return;
            if (!DA.GetData("Longitude", ref longitude)) return;
            if (!DA.GetData("Elevation", ref elevation)) return;

            #region verifications

            // Convert latitude to number
            List<long> latnum = new List<long>();
            string[] latitudeSeparated = latitude.Split('.');
            if (latitudeSeparated.Length == 4)
            {
                List<string> latitudeTrim = new List<string>();
                latitudeTrim.Add(latitudeSeparated[0].Trim());
                latitudeTrim.Add(latitudeSeparated[1].Trim());
                latitudeTrim.Add(latitudeSeparated[2].Trim());
                latitudeTrim.Add(latitudeSeparated[3].Trim());

                // After this loop the fourth value is scaled by its digit count: two digits are
                // multiplied by 10000, six by one, and seven or more give a factor below one whose
                // result the cast truncates.
                foreach (string l in latitudeTrim)
                {
                    // A part that is not a whole number, including the empty part from text like
                    // 41..30.00, stops the solve with an error.
                    if(Int64.TryParse(l,out long result))
                    {
                        latnum.Add(result);
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Latitude is not in the correct format, please read input description");
                        return;
                    }
                }

                // The fourth part holds the decimals of the seconds, kept as millionths of a second
                latnum[3] = (long)(latnum[3] * Math.Pow(10, 6 - latitudeTrim[3].Length));
                // A negative angle is negative in all its parts
                if (latitudeTrim[0].StartsWith("-"))
                {
                    for (int i = 1; i < 4; i++)
                    {
                        latnum[i] = -latnum[i];
                    }
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Latitude is not in the correct format, please read input description");
                return;
            }

            // Convert longitude to number
            List<long> lonnum = new List<long>();
            // Parsed exactly like the latitude above, with its own error text.
            string[] longitudeSeparated = longitude.Split('.');
            if (longitudeSeparated.Length == 4)
            {
                List<string> longitudeTrim = new List<string>();
                longitudeTrim.Add(longitudeSeparated[0].Trim());
                longitudeTrim.Add(longitudeSeparated[1].Trim());
                longitudeTrim.Add(longitudeSeparated[2].Trim());
                longitudeTrim.Add(longitudeSeparated[3].Trim());

                foreach (string l in longitudeTrim)
                    if (Int64.TryParse(l, out long result))
                    {
                        lonnum.Add(result);
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Longitude is not in the correct format, please read input description");
                        return;
                    }

                // The fourth part holds the decimals of the seconds, kept as millionths of a second
                lonnum[3] = (long)(lonnum[3] * Math.Pow(10, 6 - longitudeTrim[3].Length));
                // A negative angle is negative in all its parts
                if (longitudeTrim[0].StartsWith("-"))
                {
                    for (int i = 1; i < 4; i++)
                    {
                        lonnum[i] = -lonnum[i];
                    }
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Longitude is not in the correct format, please read input description");
                return;
            }

            // Only the degree part is compared with the limits.
            if (latnum[0] > 90 || latnum[0] < -90)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Latitude coordinate muste be between -90.00 and 90.00");
                return;
            }

            if (lonnum[0] > 180 || lonnum[0] < -180)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Longitude coordinate muste be between -180.00 and 180.00");
                return;
            }

            // Every check here runs before the file is opened, so a rejected input leaves the file
            // untouched.
            if (elevation > 8850 || elevation < -11000)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Datum elevation muste be between -11000 and 8850");
                return;
            }

            #endregion

            #region FilePath and credentials
            // Reading the path and credentials from the wrapper ties this component to the file
            // written by the upstream component.
            string filePath = model.Path;
            XbimEditorCredentials credentials = model.credentials;

            // The store is disposed at the end of the block, after saving and setting the outputs.
            using (IfcStore ifcModel = IfcStore.Open(filePath, credentials))
            {
                // xbim requires new instances and edits to happen inside a transaction; committing
                // before SaveAs makes the saved file include the new site.
                using (var txn = ifcModel.BeginTransaction("Creating content"))
                {

                    // The returned site is not used here; it is reached in the file through the
                    // relationships CreateSite sets up.
                    CreateSite(ifcModel, name, description, point, latnum, lonnum, elevation);

                    // Commit changes
                    txn.Commit();
                }

                // Save As
                ifcModel.SaveAs(filePath, Xbim.IO.StorageType.Ifc);

                // Set output
                IfcBIM ifcBIM = new IfcBIM(filePath, credentials);

                // Set output
                DA.SetData(0, ifcBIM);
                // The name and point outputs repeat the inputs rather than reading them back from
                // the file.
                DA.SetData(1, name);
                DA.SetData(2, point);
            }
            #endregion
        }

        /// <summary>
        /// Expects the model to hold an IfcProject and an IfcRelAggregates whose RelatingObject is
        /// that project; each angle list holds four values.
        /// </summary>
        private static IfcSite CreateSite(IfcStore model, string name, string description, Point3d location, List<long> latitude, List<long> longitude, double elevation)
        {

            var site = model.Instances.New<IfcSite>();

            site.Name = name;
            site.Description = description;

            // ELEMENT marks the site as a single complete element rather than a complex or a
            // partial site.
            site.CompositionType = IfcElementCompositionEnum.ELEMENT;

            #region Coordinates
            // The list is taken as degrees, minutes, seconds and millionths of a second in that
            // order, matching the four parsed parts.
            site.RefLatitude = new IfcCompoundPlaneAngleMeasure(latitude);
            // Longitude follows the same four-part order and sign rule as latitude.
            site.RefLongitude = new IfcCompoundPlaneAngleMeasure(longitude);
            // The elevation input is stored as given, with no unit conversion.
            site.RefElevation = elevation;
            #endregion

            #region Placement
            // The local placement has no PlacementRelTo, so the axis is taken relative to the
            // world coordinate system.
            var lp = model.Instances.New<IfcLocalPlacement>();
            var axis = model.Instances.New<IfcAxis2Placement3D>();
            lp.RelativePlacement = axis;
            // Z up and X along the world X axis give an unrotated placement; only the origin
            // moves.
            var xdir = model.Instances.New<IfcDirection>(v => v.SetXYZ(1, 0, 0));
            var zdir = model.Instances.New<IfcDirection>(v => v.SetXYZ(0, 0, 1));
            // Coordinates are copied from the Rhino point as they are, with no unit scaling.
            var loc = model.Instances.New<IfcCartesianPoint>(v => v.SetXYZ(location.X, location.Y, location.Z));
            axis.Location = loc;
            axis.Axis = zdir;
            axis.RefDirection = xdir;
            site.ObjectPlacement = lp;
            #endregion

            #region Relationships
            //get the project
            var project = model.Instances.FirstOrDefault<IfcProject>();
            //get the aggregation relationship of the project
            var rel = model.Instances.FirstOrDefault<IfcRelAggregates>(d => d.RelatingObject == project);
            // The project's existing members are cleared and replaced by the site alone, so an
            // object the project held directly, such as a bridge, is now reached only through the
            // site aggregation below.
            rel.RelatedObjects.Clear();
            rel.RelatedObjects.Add(site);

            //create a new aggregation for the site and building
            var siteAgg = model.Instances.New<IfcRelAggregates>();
            // The new relation starts empty; at most one object is added to it below.
            siteAgg.RelatingObject = site;

            // Priority is bridge, then road, then building; only the first instance of the chosen
            // type is linked, and if none exists the relation stays empty.
            var bridge = model.Instances.FirstOrDefault<IfcBridge>();
            var road = model.Instances.FirstOrDefault<IfcRoad>();
            // Create Aggregation
            if (bridge != null)
            {
                siteAgg.RelatedObjects.Add(bridge);
            }
            else if (road != null)
            {
                siteAgg.RelatedObjects.Add(road);
            }
            else
            {
                // A building is looked up only when neither a bridge nor a road exists.
                var building = model.Instances.FirstOrDefault<IfcBuilding>();
                if (building != null)
                {
                    siteAgg.RelatedObjects.Add(building);
                }
            }

            #endregion

            return site;
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Models.Properties.Resources.site;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Grasshopper uses this id to match components in saved definitions to this class.
            get { return new Guid("5CBC41DC-0131-4284-AD19-ECBCB379C925"); }
        }
    }
}
