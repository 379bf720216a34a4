/*
 * Holds a byte constant, Question, with the value 1.
 */
namespace QUASALIA.BaseFunctions.BO
{
    internal static class DmoTypeIDOffset
    {
		public const byte Question = 1;
    }
}
