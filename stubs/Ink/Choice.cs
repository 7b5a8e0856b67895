// Stands in for Ink.Runtime.Choice of inkle's ink runtime: a copy of one of inkjs's current choices.
namespace Ink.Runtime
{
    public class Choice
    {
        public string text { get; internal set; }
        public int index { get; internal set; }
    }
}
