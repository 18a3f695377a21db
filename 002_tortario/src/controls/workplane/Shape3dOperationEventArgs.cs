/*
 * Event data for a chosen 3D operation: the Shape3dOperation and its parameters as JSON text;
 * Shape3dOperationPanel passes an empty string for operations that take no parameters.
 */
using System;

namespace tortario.controls.workplane
{
    public class Shape3dOperationEventArgs : EventArgs
    {
        private Shape3dOperation operation;
        private string jsonText;

        public Shape3dOperationEventArgs(Shape3dOperation operation, string jsonText)
        {
            this.operation = operation;
            this.jsonText = jsonText;
        }

        public Shape3dOperation GetOperation()
        {
            return operation;
        }

        public string GetJsonText()
        {
            return jsonText;
        }

    }
}
