// Stands in for Ink.Runtime.Story of inkle's ink runtime: each Story is an inkjs Story (npm inkjs,
// dist/ink.js) living in its own Jint engine; every member hands on to it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Jint;
using Jint.Native;
using Jint.Runtime.Interop;
using Jint.Runtime;

namespace Ink.Runtime
{
    public class Story
    {
        // ink.js is parsed once and run in every engine.
        static readonly Lazy<Prepared<Acornima.Ast.Script>> InkJs = new Lazy<Prepared<Acornima.Ast.Script>>(() => Engine.PrepareScript(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ink.js")), "ink.js"));

        readonly Engine js = new Engine();
        readonly JsValue story, keys;
        Container main;

        public Story(string json)
        {
            js.Execute(InkJs.Value);
            keys = js.Evaluate("m => Array.from(m.keys())");
            story = Invoke(js.Evaluate("j => new inkjs.Story(j)"), JsValue.Undefined, json.TrimStart('\uFEFF'));
            state = new StoryState(this);
        }

        public StoryState state { get; }
        public bool canContinue => story.Get("canContinue").AsBoolean();
        public string Continue() => Call(story, "Continue").AsString();
        public void ChooseChoiceIndex(int choiceIdx) => Call(story, "ChooseChoiceIndex", choiceIdx);
        public void ChoosePathString(string path) => Call(story, "ChoosePathString", path);
        public Container mainContentContainer => main ??= new Container(this, story.Get("mainContentContainer"));

        public List<string> currentTags
        {
            get
            {
                var tags = new List<string>();
                foreach (var t in story.Get("currentTags").AsArray()) tags.Add(t.AsString());
                return tags;
            }
        }

        public List<Choice> currentChoices
        {
            get
            {
                var choices = new List<Choice>();
                // Each read builds new Choice objects holding only text and index, whereas ink's
                // own currentChoices hands back the Choice objects its story state keeps, with
                // more members.
                foreach (var c in story.Get("currentChoices").AsArray())
                    choices.Add(new Choice { text = c.Get("text").AsString(), index = (int)c.Get("index").AsNumber() });
                return choices;
            }
        }

        // External functions: ink's numbers and strings are converted to the types the delegate takes.
        public void BindExternalFunction(string funcName, Action f) => Bind(funcName, 0, a => { f(); return null; });
        public void BindExternalFunction<T>(string funcName, Action<T> f) => Bind(funcName, 1, a => { f(Arg<T>(a[0])); return null; });
        public void BindExternalFunction<T1, T2>(string funcName, Action<T1, T2> f) =>
            Bind(funcName, 2, a => { f(Arg<T1>(a[0]), Arg<T2>(a[1])); return null; });
        public void BindExternalFunction<T1, T2, T3>(string funcName, Action<T1, T2, T3> f) =>
            Bind(funcName, 3, a => { f(Arg<T1>(a[0]), Arg<T2>(a[1]), Arg<T3>(a[2])); return null; });
        public void BindExternalFunction<T>(string funcName, Func<T, object> f) => Bind(funcName, 1, a => f(Arg<T>(a[0])));

        void Bind(string name, int argCount, Func<JsValue[], object> f) =>
            Call(story, "BindExternalFunction", name, new ClrFunction(js, name, (self, a) => JsValue.FromObject(js, f(a)), argCount));

        static T Arg<T>(JsValue v)
        {
            if (v.IsNull() || v.IsUndefined()) return default;
            if (typeof(T) == typeof(string)) return (T)(object)TypeConverter.ToString(v);
            if (v.IsString()) throw new InvalidCastException($"external function argument \"{v}\" is a string, not {typeof(T).Name}");
            return (T)Convert.ChangeType(v.ToObject(), typeof(T), CultureInfo.InvariantCulture);
        }

        // ink's errors come out as Jint's JavaScriptException, with ink's message.
        internal JsValue Call(JsValue obj, string method, params JsValue[] args) => Invoke(obj.Get(method), obj, args);
        JsValue Invoke(JsValue fn, JsValue self, params JsValue[] args) => js.Invoke(fn, self, args);

        internal JsValue StateObject => story.Get("state");

        internal Dictionary<string, Container> NamedContent(JsValue container)
        {
            var named = new Dictionary<string, Container>();
            var map = container.Get("namedContent");
            foreach (var k in Invoke(keys, JsValue.Undefined, map).AsArray())
                named[k.AsString()] = new Container(this, Call(map, "get", k));
            return named;
        }
    }
}
