// Stand-in for Unity's AssetBundle. The stand-in reads its own plain-text bundle format:
//
//   # comment                       (whole lines only)
//   asset NAME                      starts a root GameObject NAME; it is loaded as a parked asset
//   node PATH [pos x y z] [rot x y z] [scale x y z] [layer n] [active 0|1]
//                                   a child GameObject at PATH ('/'-separated below the root, the
//                                   parent must exist; '.' is the root itself); rot is Euler degrees
//   comp PATH TYPE                  adds a component, by full type name from any loaded assembly, this
//                                   engine's own first ('UnityEngine.' may be left out), to the object at PATH
//   set FIELD VALUE                 sets a field of the last component; FIELD may reach into nested
//                                   fields with dots (main.startSize)
//
// VALUE is a number, true/false, an enum name, a word or "quoted string", null, (n n ...) for
// vectors and colours (as many numbers as a constructor takes: (r g b a) for Color), @PATH for the
// object at PATH (as GameObject, Transform or whichever component the field wants), [v, v] for
// arrays and lists, or {field=v field=v} for structs and classes. Values also convert through a
// type's implicit operators, so a number fills a MinMaxCurve. References resolve after the whole
// file is read.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly Dictionary<string, GameObject> assets = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            bundle.Read(File.ReadAllLines(path));
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            if (!assets.TryGetValue(name, out var g)) return null;
            return typeof(T).IsAssignableFrom(typeof(GameObject)) ? g as T : g.GetComponent(typeof(T)) as T;
        }

        void Read(string[] lines)
        {
            GameObject root = null;
            Component comp = null;
            var late = new List<(int, Action)>();
            for (int n = 0; n < lines.Length; n++)
            {
                var tk = Tokens(lines[n]);
                if (tk.Count == 0 || tk[0].StartsWith("#")) continue;
                try
                {
                    switch (tk[0])
                    {
                        case "asset":
                            assets[tk[1]] = root = Engine.Park(new GameObject(tk[1]));
                            break;
                        case "node":
                            var g = tk[1] == "." ? root : new GameObject(tk[1].Split('/').Last());
                            if (g != root) g.transform.SetParent(Node(root, tk[1].Contains('/') ? tk[1].Substring(0, tk[1].LastIndexOf('/')) : ".").transform, false);
                            for (int i = 2; i < tk.Count; i++)
                            {
                                Vector3 V() => new Vector3(F(tk[i + 1]), F(tk[i + 2]), F(tk[i + 3]));
                                switch (tk[i])
                                {
                                    case "pos": g.transform.localPosition = V(); i += 3; break;
                                    case "rot": g.transform.localRotation = Quaternion.Euler(V()); i += 3; break;
                                    case "scale": g.transform.localScale = V(); i += 3; break;
                                    case "layer": g.layer = int.Parse(tk[++i]); break;
                                    case "active": g.SetActive(tk[++i] == "1"); break;
                                    default: throw new FormatException("unknown node option " + tk[i]);
                                }
                            }
                            break;
                        case "comp":
                            comp = Node(root, tk[1]).AddComponent(FindType(tk[2]));
                            break;
                        case "set":
                            var (target, top) = (comp, root);
                            late.Add((n, () => { int i = 2; Assign(target, tk[1].Split('.'), 0, t => Parse(t, tk, ref i, top)); }));
                            break;
                        default: throw new FormatException("unknown statement " + tk[0]);
                    }
                }
                catch (Exception e) { throw new FormatException("line " + (n + 1) + ": " + e.Message, e); }
            }
            foreach (var (n, a) in late)
                try { a(); } catch (Exception e) { throw new FormatException("line " + (n + 1) + ": " + e.Message, e); }
        }

        static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        static List<string> Tokens(string line)
        {
            var tk = new List<string>();
            var cur = "";
            void Flush() { if (cur.Length > 0) tk.Add(cur); cur = ""; }
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (char.IsWhiteSpace(c)) Flush();
                else if ("()[]{}=,".IndexOf(c) >= 0) { Flush(); tk.Add(c.ToString()); }
                else if (c == '"') { Flush(); int e = line.IndexOf('"', i + 1); tk.Add(line.Substring(i, e - i + 1)); i = e; }
                else cur += c;
            }
            Flush();
            return tk;
        }

        static GameObject Node(GameObject root, string path) =>
            path == "." ? root : root.transform.Find(path)?.gameObject ?? throw new FormatException("no object at " + path);

        static Type FindType(string name)
        {
            var types = AppDomain.CurrentDomain.GetAssemblies().Prepend(typeof(AssetBundle).Assembly).SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } });
            return types.FirstOrDefault(t => t.FullName == name || t.FullName == "UnityEngine." + name)
                ?? types.FirstOrDefault(t => t.Name == name) ?? throw new FormatException("unknown type " + name);
        }

        static void Assign(object target, string[] path, int k, Func<Type, object> value)
        {
            FieldInfo f = null;
            for (var t = target.GetType(); f == null && t != null; t = t.BaseType)
                f = t.GetField(path[k], BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (f == null) throw new FormatException("no field " + path[k] + " on " + target.GetType());
            if (k == path.Length - 1) { f.SetValue(target, value(f.FieldType)); return; }
            var inner = f.GetValue(target);
            Assign(inner, path, k + 1, value);
            f.SetValue(target, inner);
        }

        static object Parse(Type t, List<string> tk, ref int i, GameObject root)
        {
            var s = tk[i++];
            if (s == "null") return null;
            if (s == "[")
            {
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = new List<object>();
                for (; tk[i] != "]"; i++) if (tk[i] != ",") { items.Add(Parse(et, tk, ref i, root)); i--; }
                i++;
                var list = t.IsArray ? Array.CreateInstance(et, items.Count) : (IList)Activator.CreateInstance(t);
                for (int k = 0; k < items.Count; k++) if (list is Array a) a.SetValue(items[k], k); else list.Add(items[k]);
                return list;
            }
            if (s == "{")
            {
                var o = Activator.CreateInstance(t, true);
                while (tk[i] != "}")
                {
                    if (tk[i] == ",") { i++; continue; }
                    var field = tk[i];
                    i += 2;
                    int j = i;
                    Assign(o, new[] { field }, 0, ft => Parse(ft, tk, ref j, root));
                    i = j;
                }
                i++;
                return o;
            }
            if (s == "(")
            {
                var nums = new List<object>();
                while (tk[i] != ")") nums.Add(F(tk[i++]));
                i++;
                return Via(t, x => x.GetConstructor(nums.Select(_ => typeof(float)).ToArray())?.Invoke(nums.ToArray()));
            }
            if (s.StartsWith("@"))
            {
                var g = Node(root, s.Substring(1));
                return t.IsAssignableFrom(typeof(GameObject)) ? g : (object)g.GetComponent(t);
            }
            if (s.StartsWith("\"")) return s.Trim('"');
            return Via(t, x => x == typeof(string) ? s : x == typeof(bool) ? (object)(s == "true" || s == "1")
                : x.IsEnum ? Enum.Parse(x, s) : x.IsPrimitive ? Convert.ChangeType(double.Parse(s, CultureInfo.InvariantCulture), x, CultureInfo.InvariantCulture) : null);
        }

        // Makes a value of type t, or of a type that t converts from implicitly.
        static object Via(Type t, Func<Type, object> make)
        {
            var v = make(t);
            if (v != null) return v;
            foreach (var op in t.GetMethods(BindingFlags.Public | BindingFlags.Static).Where(m => m.Name == "op_Implicit" && m.ReturnType == t))
                if ((v = make(op.GetParameters()[0].ParameterType)) != null) return op.Invoke(null, new[] { v });
            throw new FormatException("cannot make a " + t.Name);
        }
    }
}
