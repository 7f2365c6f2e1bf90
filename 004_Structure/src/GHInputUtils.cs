using Grasshopper.Kernel;

namespace Structure
{
    public static class GHInputUtils
    {
        /// <summary>
        /// Reports an error naming the input and returns false when the input at index holds more
        /// than one item.
        /// </summary>
        public static bool CheckSingleItemInput(GH_Component component, int index, string name)
        {
            if (component.Params.Input[index].VolatileDataCount > 1)
            {
                component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"{name} must be a single item, not a list");
                return false;
            }
            return true;
        }
    }
}
