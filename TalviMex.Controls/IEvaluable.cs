/*
 * Contract for objects exposing a readable and settable Evaluable flag.
 */
namespace TalviMex.Controls
{
    public interface IEvaluable {
        bool Evaluable { get; set; }
    }
}
