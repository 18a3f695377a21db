using System;

namespace tortario.windows
{
    /// <summary>
    /// Carries an expression string for evaluation to handlers, read through GetExpression.
    /// </summary>
    public class ExpressionEvalEventArgs : EventArgs
    {
        private string expression;

        public ExpressionEvalEventArgs(string expression)
        {
            this.expression = expression;
        }

        public string GetExpression()
        {
            return expression;
        }
    }
}
