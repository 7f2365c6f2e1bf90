// Stand-in for the Xbim toolkit's IFC4X3 classes (an IFC library not served here): the entities
// that the Site component calls. Where IFC4X3 keeps IFC4's attributes, a class extends IFC4's.
using System.Collections.Generic;
using System.Linq;
using Xbim.Common;
using Xbim.Ifc4x3.ProductExtension;

namespace Xbim.Ifc4x3.MeasureResource
{
    /// <summary>
    /// Degrees, minutes, seconds and millionths of a second, written as a list of integers.
    /// </summary>
    public struct IfcCompoundPlaneAngleMeasure : IExpressValueType
    {
        public IfcCompoundPlaneAngleMeasure(IEnumerable<long> value)
        {
            Value = value.Cast<object>().ToList();
        }

        public object Value { get; }
    }
}

namespace Xbim.Ifc4x3.Kernel
{
    public class IfcProject : Ifc4.Kernel.IfcProject
    {
    }

    public class IfcRelAggregates : Ifc4.Kernel.IfcRelAggregates
    {
    }
}

namespace Xbim.Ifc4x3.GeometryResource
{
    public class IfcCartesianPoint : Ifc4.GeometryResource.IfcCartesianPoint
    {
    }

    public class IfcDirection : Ifc4.GeometryResource.IfcDirection
    {
    }

    public class IfcAxis2Placement3D : Ifc4.GeometryResource.IfcAxis2Placement3D
    {
    }
}

namespace Xbim.Ifc4x3.GeometricConstraintResource
{
    public class IfcLocalPlacement : Ifc4.GeometricConstraintResource.IfcLocalPlacement
    {
    }
}

namespace Xbim.Ifc4x3.ProductExtension
{
    public enum IfcElementCompositionEnum { COMPLEX, ELEMENT, PARTIAL }

    public abstract class IfcSpatialStructureElement : Ifc4.Kernel.IfcProduct
    {
        protected override int Arity => 9;
        public IfcElementCompositionEnum? CompositionType { get => Get<IfcElementCompositionEnum?>(8); set => Set(8, value); }
    }

    public abstract class IfcFacility : IfcSpatialStructureElement
    {
    }

    public class IfcSite : IfcSpatialStructureElement
    {
        protected override int Arity => 14;
        public MeasureResource.IfcCompoundPlaneAngleMeasure? RefLatitude { get => Get<MeasureResource.IfcCompoundPlaneAngleMeasure?>(9); set => Set(9, value); }
        public MeasureResource.IfcCompoundPlaneAngleMeasure? RefLongitude { get => Get<MeasureResource.IfcCompoundPlaneAngleMeasure?>(10); set => Set(10, value); }
        /// <summary>
        /// Xbim types RefElevation as IfcLengthMeasure?, but this stub holds a plain double.
        /// </summary>
        public double? RefElevation { get => Get<double?>(11); set => Set(11, value); }
    }

    public class IfcBuilding : IfcFacility
    {
        protected override int Arity => 12;
    }

    public class IfcBridge : IfcFacility
    {
        protected override int Arity => 10;
    }
}

namespace Xbim.Ifc4x3.RoadDomain
{
    public class IfcRoad : IfcFacility
    {
        protected override int Arity => 10;
    }
}
