/*
 * Handler signature that receives a single action string and returns nothing.
 */
namespace TalviMex.Controls
{
    public delegate void EvaluationEventHandler(string action);
}
