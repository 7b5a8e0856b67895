// Stands in for Ink.Runtime.StoryState of inkle's ink runtime: hands on to the inkjs story's state.
using Jint;

namespace Ink.Runtime
{
    public class StoryState
    {
        readonly Story story;
        internal StoryState(Story story) { this.story = story; }

        public int VisitCountAtPathString(string pathString) =>
            (int)story.Call(story.StateObject, "VisitCountAtPathString", pathString).AsNumber();
        public string ToJson() => story.Call(story.StateObject, "ToJson").AsString();
        public void LoadJson(string json) => story.Call(story.StateObject, "LoadJson", json.TrimStart('\uFEFF'));
    }
}
