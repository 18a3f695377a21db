/*
 * Event data for a newly added 3D shape: its Shape3dType and a JSON string describing it, both
 * fixed in the constructor and read back through the two getters.
 */
using System;

namespace tortario.controls.workplane
{
    public class Shape3dAddedEventArgs : EventArgs
    {
        private Shape3dType shapeType;
        private string shapeJson;

        public Shape3dAddedEventArgs(Shape3dType shapeType, string shapeJson)
        {
            this.shapeType = shapeType;
            this.shapeJson = shapeJson;
        }

        public Shape3dType GetShapeType()
        {
            return shapeType;
        }
        
        public string GetShapeJson()
        {
            return shapeJson;
        }

    }
}
