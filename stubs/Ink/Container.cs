// Stands in for Ink.Runtime.Container of inkle's ink runtime, only for namedContent (the names of
// the knots in Story.mainContentContainer, and of what a knot holds), read from inkjs on first use.
using System.Collections.Generic;
using Jint.Native;

namespace Ink.Runtime
{
    public class Container
    {
        readonly Story story;
        readonly JsValue container;
        Dictionary<string, Container> named;
        internal Container(Story story, JsValue container) { this.story = story; this.container = container; }

        public Dictionary<string, Container> namedContent => named ??= story.NamedContent(container);
    }
}
