// Stand-in for the Xbim toolkit's IFC4 classes (an IFC library not served here): the entities that
// the components call, each attribute at its position in the IFC4 schema.
using System.Collections.Generic;
using System.Linq;
using Xbim.Common;
using Xbim.Ifc4.GeometricConstraintResource;
using Xbim.Ifc4.GeometryResource;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.Kernel;
using Xbim.Ifc4.MaterialResource;
using Xbim.Ifc4.ProfileResource;
using Xbim.Ifc4.RepresentationResource;
using Xbim.Ifc4.StructuralLoadResource;
using Xbim.Ifc4.TopologyResource;

namespace Xbim.Ifc4.Interfaces
{
    public enum IfcStructuralCurveMemberTypeEnum { RIGID_JOINED_MEMBER, PIN_JOINED_MEMBER, CABLE, TENSION_MEMBER, COMPRESSION_MEMBER, USERDEFINED, NOTDEFINED }
    public enum IfcStructuralSurfaceMemberTypeEnum { BENDING_ELEMENT, MEMBRANE_ELEMENT, SHELL, USERDEFINED, NOTDEFINED }
    public enum IfcLoadGroupTypeEnum { LOAD_GROUP, LOAD_CASE, LOAD_COMBINATION, USERDEFINED, NOTDEFINED }
    public enum IfcActionTypeEnum { PERMANENT_G, VARIABLE_Q, EXTRAORDINARY_A, USERDEFINED, NOTDEFINED }
    public enum IfcActionSourceTypeEnum { DEAD_LOAD_G, LIVE_LOAD_Q, SNOW_S, WIND_W, PRESTRESSING_P, EARTHQUAKE_E, USERDEFINED, NOTDEFINED }
    public enum IfcGlobalOrLocalEnum { GLOBAL_COORDS, LOCAL_COORDS }
    public enum IfcStructuralCurveActivityTypeEnum { CONST, LINEAR, POLYGONAL, EQUIDISTANT, SINUS, PARABOLA, DISCRETE, USERDEFINED, NOTDEFINED }
    public enum IfcProjectedOrTrueLengthEnum { PROJECTED_LENGTH, TRUE_LENGTH }
    public enum IfcAnalysisModelTypeEnum { IN_PLANE_LOADING_2D, OUT_PLANE_LOADING_2D, LOADING_3D, USERDEFINED, NOTDEFINED }
    public enum IfcProfileTypeEnum { CURVE, AREA }
}

namespace Xbim.Ifc4.MeasureResource
{
    public struct IfcLengthMeasure : IExpressValueType
    {
        public IfcLengthMeasure(double value) { Value = value; }
        public object Value { get; }
    }

    public struct IfcRatioMeasure : IExpressValueType
    {
        public IfcRatioMeasure(double value) { Value = value; }
        public object Value { get; }
    }
}

namespace Xbim.Ifc4.Kernel
{
    public abstract class IfcRoot : PersistEntity
    {
        protected override int Arity => 4;
        /// <summary>
        /// GlobalId, Name and Description are plain strings here, and OwnerHistory is any
        /// PersistEntity. In Xbim, GlobalId is an IfcGloballyUniqueId, Name is a nullable IfcLabel,
        /// Description is a nullable IfcText and OwnerHistory is an IfcOwnerHistory.
        /// </summary>
        public string GlobalId { get => Get<string>(0); set => Set(0, value); }
        public PersistEntity OwnerHistory { get => Get<PersistEntity>(1); set => Set(1, value); }
        public string Name { get => Get<string>(2); set => Set(2, value); }
        public string Description { get => Get<string>(3); set => Set(3, value); }
    }

    public abstract class IfcObjectDefinition : IfcRoot
    {
    }

    public abstract class IfcObject : IfcObjectDefinition
    {
        /// <summary>
        /// Xbim exposes IfcObject's ObjectType at position 4. This stub has no property for it, so
        /// the slot is reachable only through the arity.
        /// </summary>
        protected override int Arity => 5;
    }

    public abstract class IfcProduct : IfcObject
    {
        protected override int Arity => 7;
        public IfcObjectPlacement ObjectPlacement { get => Get<IfcObjectPlacement>(5); set => Set(5, value); }
        public IfcProductRepresentation Representation { get => Get<IfcProductRepresentation>(6); set => Set(6, value); }
    }

    public abstract class IfcGroup : IfcObject
    {
        public IEnumerable<IfcRelAssignsToGroup> IsGroupedBy => Inverse<IfcRelAssignsToGroup>(r => r.RelatingGroup);
    }

    /// <summary>
    /// IFC4 and Xbim derive IfcProject from IfcContext. Here it extends IfcObjectDefinition
    /// directly, and of IfcContext's attributes only RepresentationContexts at position 7 has a
    /// property.
    /// </summary>
    public class IfcProject : IfcObjectDefinition
    {
        protected override int Arity => 9;
        public ItemSet<IfcGeometricRepresentationContext> RepresentationContexts => Items<IfcGeometricRepresentationContext>(7);
    }

    public class IfcRelAssignsToGroup : IfcRoot
    {
        protected override int Arity => 7;
        public ItemSet<IfcObjectDefinition> RelatedObjects => Items<IfcObjectDefinition>(4);
        public IfcGroup RelatingGroup { get => Get<IfcGroup>(6); set => Set(6, value); }
    }

    public class IfcRelAggregates : IfcRoot
    {
        protected override int Arity => 6;
        public IfcObjectDefinition RelatingObject { get => Get<IfcObjectDefinition>(4); set => Set(4, value); }
        public ItemSet<IfcObjectDefinition> RelatedObjects => Items<IfcObjectDefinition>(5);
    }
}

namespace Xbim.Ifc4.ProductExtension
{
    public class IfcRelAssociatesMaterial : IfcRoot
    {
        protected override int Arity => 6;
        public ItemSet<IfcObjectDefinition> RelatedObjects => Items<IfcObjectDefinition>(4);
        public PersistEntity RelatingMaterial { get => Get<PersistEntity>(5); set => Set(5, value); }
    }
}

namespace Xbim.Ifc4.MaterialResource
{
    public class IfcMaterial : PersistEntity
    {
        protected override int Arity => 3;
        public string Name { get => Get<string>(0); set => Set(0, value); }
    }

    public class IfcMaterialProfile : PersistEntity
    {
        protected override int Arity => 6;
        public IfcMaterial Material { get => Get<IfcMaterial>(2); set => Set(2, value); }
        public IfcProfileDef Profile { get => Get<IfcProfileDef>(3); set => Set(3, value); }
    }

    public class IfcMaterialProfileSet : PersistEntity
    {
        protected override int Arity => 4;
        public ItemSet<IfcMaterialProfile> MaterialProfiles => Items<IfcMaterialProfile>(2);
    }

    public class IfcMaterialProfileSetUsage : PersistEntity
    {
        protected override int Arity => 3;
        public IfcMaterialProfileSet ForProfileSet { get => Get<IfcMaterialProfileSet>(0); set => Set(0, value); }
    }
}

namespace Xbim.Ifc4.ProfileResource
{
    public class IfcProfileDef : PersistEntity
    {
        protected override int Arity => 2;
        public IfcProfileTypeEnum ProfileType { get => Get<IfcProfileTypeEnum>(0); set => Set(0, value); }
        public string ProfileName { get => Get<string>(1); set => Set(1, value); }
    }

    public class IfcProfileProperties : PersistEntity
    {
        protected override int Arity => 4;
        public string Name { get => Get<string>(0); set => Set(0, value); }
        public IfcProfileDef ProfileDefinition { get => Get<IfcProfileDef>(3); set => Set(3, value); }
    }
}

namespace Xbim.Ifc4.GeometryResource
{
    public abstract class IfcRepresentationItem : PersistEntity
    {
    }

    public abstract class IfcPoint : IfcRepresentationItem
    {
    }

    public class IfcCartesianPoint : IfcPoint
    {
        protected override int Arity => 1;
        public ItemSet<double> Coordinates => Items<double>(0);
        public double X => Coordinates.ElementAtOrDefault(0);
        public double Y => Coordinates.ElementAtOrDefault(1);
        public double Z => Coordinates.ElementAtOrDefault(2);

        public void SetXYZ(double x, double y, double z)
        {
            Set(0, new List<object> { x, y, z });
        }
    }

    public class IfcDirection : IfcRepresentationItem
    {
        protected override int Arity => 1;

        public void SetXYZ(double x, double y, double z)
        {
            Set(0, new List<object> { x, y, z });
        }
    }

    public class IfcAxis2Placement3D : IfcRepresentationItem
    {
        protected override int Arity => 3;
        public IfcCartesianPoint Location { get => Get<IfcCartesianPoint>(0); set => Set(0, value); }
        public IfcDirection Axis { get => Get<IfcDirection>(1); set => Set(1, value); }
        public IfcDirection RefDirection { get => Get<IfcDirection>(2); set => Set(2, value); }
    }

    public class IfcPlane : IfcRepresentationItem
    {
        protected override int Arity => 1;
        public IfcAxis2Placement3D Position { get => Get<IfcAxis2Placement3D>(0); set => Set(0, value); }
    }
}

namespace Xbim.Ifc4.GeometricConstraintResource
{
    public abstract class IfcObjectPlacement : PersistEntity
    {
    }

    public class IfcLocalPlacement : IfcObjectPlacement
    {
        protected override int Arity => 2;
        /// <summary>
        /// IFC4 and Xbim type RelativePlacement as the IfcAxis2Placement select. This stub accepts
        /// only an IfcAxis2Placement3D, and PlacementRelTo at position 0 has no property.
        /// </summary>
        public IfcAxis2Placement3D RelativePlacement { get => Get<IfcAxis2Placement3D>(1); set => Set(1, value); }
    }
}

namespace Xbim.Ifc4.RepresentationResource
{
    public class IfcGeometricRepresentationContext : PersistEntity
    {
        protected override int Arity => 6;
        public string ContextType { get => Get<string>(1); set => Set(1, value); }
        public long CoordinateSpaceDimension { get => Get<long>(2); set => Set(2, value); }
        public double? Precision { get => Get<double?>(3); set => Set(3, value); }
        public IfcAxis2Placement3D WorldCoordinateSystem { get => Get<IfcAxis2Placement3D>(4); set => Set(4, value); }
    }

    public class IfcRepresentation : PersistEntity
    {
        protected override int Arity => 4;
        public IfcGeometricRepresentationContext ContextOfItems { get => Get<IfcGeometricRepresentationContext>(0); set => Set(0, value); }
        public string RepresentationType { get => Get<string>(2); set => Set(2, value); }
        public ItemSet<IfcRepresentationItem> Items => Items<IfcRepresentationItem>(3);
    }

    public class IfcTopologyRepresentation : IfcRepresentation
    {
    }

    public class IfcProductRepresentation : PersistEntity
    {
        protected override int Arity => 3;
        public ItemSet<IfcRepresentation> Representations => Items<IfcRepresentation>(2);
    }

    public class IfcProductDefinitionShape : IfcProductRepresentation
    {
    }
}

namespace Xbim.Ifc4.TopologyResource
{
    public class IfcVertex : IfcRepresentationItem
    {
    }

    public class IfcVertexPoint : IfcVertex
    {
        protected override int Arity => 1;
        public IfcPoint VertexGeometry { get => Get<IfcPoint>(0); set => Set(0, value); }
    }

    public class IfcEdge : IfcRepresentationItem
    {
        protected override int Arity => 2;
        public IfcVertex EdgeStart { get => Get<IfcVertex>(0); set => Set(0, value); }
        public IfcVertex EdgeEnd { get => Get<IfcVertex>(1); set => Set(1, value); }
    }

    /// <summary>
    /// Its start and end are derived from the edge it orients, and written as *.
    /// </summary>
    public class IfcOrientedEdge : IfcEdge
    {
        public IfcOrientedEdge()
        {
            Attributes[0] = Attributes[1] = Express.Derived;
        }

        protected override int Arity => 4;
        public IfcEdge EdgeElement { get => Get<IfcEdge>(2); set => Set(2, value); }
        public bool Orientation { get => Get<bool>(3); set => Set(3, value); }
    }

    public abstract class IfcLoop : IfcRepresentationItem
    {
    }

    public class IfcEdgeLoop : IfcLoop
    {
        protected override int Arity => 1;
        public ItemSet<IfcOrientedEdge> EdgeList => Items<IfcOrientedEdge>(0);
    }

    public class IfcFaceBound : IfcRepresentationItem
    {
        protected override int Arity => 2;
        public IfcLoop Bound { get => Get<IfcLoop>(0); set => Set(0, value); }
        public bool Orientation { get => Get<bool>(1); set => Set(1, value); }
    }

    public class IfcFaceSurface : IfcRepresentationItem
    {
        protected override int Arity => 3;
        public ItemSet<IfcFaceBound> Bounds => Items<IfcFaceBound>(0);
        /// <summary>
        /// In IFC4 and in Xbim, FaceSurface is any IfcSurface; here only an IfcPlane fits.
        /// </summary>
        public IfcPlane FaceSurface { get => Get<IfcPlane>(1); set => Set(1, value); }
        public bool SameSense { get => Get<bool>(2); set => Set(2, value); }
    }
}

namespace Xbim.Ifc4.StructuralLoadResource
{
    public abstract class IfcStructuralLoad : PersistEntity
    {
    }

    public class IfcStructuralLoadLinearForce : IfcStructuralLoad
    {
        protected override int Arity => 7;
        public double? LinearForceX { get => Get<double?>(1); set => Set(1, value); }
        public double? LinearForceY { get => Get<double?>(2); set => Set(2, value); }
        public double? LinearForceZ { get => Get<double?>(3); set => Set(3, value); }
        public double? LinearMomentX { get => Get<double?>(4); set => Set(4, value); }
        public double? LinearMomentY { get => Get<double?>(5); set => Set(5, value); }
        public double? LinearMomentZ { get => Get<double?>(6); set => Set(6, value); }
    }

    public class IfcStructuralLoadConfiguration : IfcStructuralLoad
    {
        protected override int Arity => 3;
        public ItemSet<IfcStructuralLoad> Values => Items<IfcStructuralLoad>(1);
        public ItemSet<ItemSet<MeasureResource.IfcLengthMeasure>> Locations => Items<ItemSet<MeasureResource.IfcLengthMeasure>>(2);
    }
}

namespace Xbim.Ifc4.StructuralAnalysisDomain
{
    public abstract class IfcStructuralItem : IfcProduct
    {
    }

    /// <summary>
    /// IFC4 puts IfcStructuralConnection between IfcStructuralItem and this class, but here the
    /// class derives from IfcStructuralItem directly. AppliedCondition at position 7 and
    /// ConditionCoordinateSystem at 8 therefore exist only as unnamed slots.
    /// </summary>
    public class IfcStructuralPointConnection : IfcStructuralItem
    {
        protected override int Arity => 9;
    }

    public abstract class IfcStructuralMember : IfcStructuralItem
    {
        public IEnumerable<IfcRelConnectsStructuralMember> ConnectedBy => Inverse<IfcRelConnectsStructuralMember>(r => r.RelatingStructuralMember);
    }

    public class IfcStructuralCurveMember : IfcStructuralMember
    {
        protected override int Arity => 9;
        public IfcStructuralCurveMemberTypeEnum PredefinedType { get => Get<IfcStructuralCurveMemberTypeEnum>(7); set => Set(7, value); }
    }

    public class IfcStructuralSurfaceMember : IfcStructuralMember
    {
        protected override int Arity => 9;
        public IfcStructuralSurfaceMemberTypeEnum PredefinedType { get => Get<IfcStructuralSurfaceMemberTypeEnum>(7); set => Set(7, value); }
        public double? Thickness { get => Get<double?>(8); set => Set(8, value); }
    }

    public class IfcStructuralLinearAction : IfcProduct
    {
        protected override int Arity => 12;
        public IfcStructuralLoad AppliedLoad { get => Get<IfcStructuralLoad>(7); set => Set(7, value); }
        public IfcGlobalOrLocalEnum GlobalOrLocal { get => Get<IfcGlobalOrLocalEnum>(8); set => Set(8, value); }
        public IfcProjectedOrTrueLengthEnum ProjectedOrTrue { get => Get<IfcProjectedOrTrueLengthEnum>(10); set => Set(10, value); }
        public IfcStructuralCurveActivityTypeEnum PredefinedType { get => Get<IfcStructuralCurveActivityTypeEnum>(11); set => Set(11, value); }
    }

    public class IfcStructuralAnalysisModel : IfcGroup
    {
        protected override int Arity => 10;
        public IfcAnalysisModelTypeEnum PredefinedType { get => Get<IfcAnalysisModelTypeEnum>(5); set => Set(5, value); }
    }

    public class IfcStructuralLoadGroup : IfcGroup
    {
        protected override int Arity => 10;
        public IfcLoadGroupTypeEnum PredefinedType { get => Get<IfcLoadGroupTypeEnum>(5); set => Set(5, value); }
        public IfcActionTypeEnum ActionType { get => Get<IfcActionTypeEnum>(6); set => Set(6, value); }
        public IfcActionSourceTypeEnum ActionSource { get => Get<IfcActionSourceTypeEnum>(7); set => Set(7, value); }
    }

    public class IfcStructuralLoadCase : IfcStructuralLoadGroup
    {
        protected override int Arity => 11;
        public ItemSet<MeasureResource.IfcRatioMeasure> SelfWeightCoefficients => Items<MeasureResource.IfcRatioMeasure>(10);
    }

    public class IfcRelConnectsStructuralMember : IfcRoot
    {
        protected override int Arity => 10;
        public IfcStructuralMember RelatingStructuralMember { get => Get<IfcStructuralMember>(4); set => Set(4, value); }
        public IfcStructuralPointConnection RelatedStructuralConnection { get => Get<IfcStructuralPointConnection>(5); set => Set(5, value); }
    }

    public class IfcRelConnectsStructuralActivity : IfcRoot
    {
        protected override int Arity => 6;
        public PersistEntity RelatingElement { get => Get<PersistEntity>(4); set => Set(4, value); }
        public IfcStructuralLinearAction RelatedStructuralActivity { get => Get<IfcStructuralLinearAction>(5); set => Set(5, value); }
    }
}
