// Stand-in for NVelocity (the .NET port of Apache Velocity), which no registry serves: only the calls that 011's
// SugarCrmMailAlertCommand makes. VelocityEngine.Init reads "file.resource.loader.path" (one folder or a list),
// GetTemplate finds the file in the first of those folders that holds it, and Template.Merge writes the template with
// every $name, $!name, ${name} and $!{name} whose name the context holds replaced by the value's text. No directives
// (#if, #foreach ...), no property or method calls; a reference the context does not hold stays as written ($!name: empty).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Commons.Collections;
using NVelocity.Context;

namespace Commons.Collections
{
    public class ExtendedProperties
    {
        private readonly Dictionary<string, object> m_properties = new Dictionary<string, object>();

        public void SetProperty(string key, object value)
        {
            m_properties[key] = value;
        }

        public object GetProperty(string key)
        {
            object value;
            return m_properties.TryGetValue(key, out value) ? value : null;
        }
    }
}

namespace NVelocity.Context
{
    public interface IContext
    {
        object Put(string key, object value);
        object Get(string key);
        bool ContainsKey(object key);
    }
}

namespace NVelocity
{
    public class VelocityContext : IContext
    {
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        public object Put(string key, object value)
        {
            object old = Get(key);
            m_values[key] = value;
            return old;
        }

        public object Get(string key)
        {
            object value;
            return key != null && m_values.TryGetValue(key, out value) ? value : null;
        }

        public bool ContainsKey(object key)
        {
            return key is string name && m_values.ContainsKey(name);
        }
    }

    public class Template
    {
        private static readonly Regex Reference = new Regex(@"\$(!?)(?:\{([A-Za-z][\w-]*)\}|([A-Za-z][\w-]*))");

        public string Name { get; private set; }
        public string Text { get; private set; }

        public Template(string name, string text)
        {
            Name = name;
            Text = text;
        }

        public void Merge(IContext context, TextWriter writer)
        {
            writer.Write(Reference.Replace(Text, m =>
            {
                string name = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
                object value = context.Get(name);
                if (value != null) return value.ToString();
                return m.Groups[1].Value == "!" ? "" : m.Value;
            }));
        }
    }
}

namespace NVelocity.App
{
    public class VelocityEngine
    {
        private readonly List<string> m_paths = new List<string>();

        public void Init(ExtendedProperties properties)
        {
            object paths = properties == null ? null : properties.GetProperty("file.resource.loader.path");
            if (paths is string path) m_paths.Add(path);
            else if (paths is IEnumerable list) foreach (object p in list) m_paths.Add(Convert.ToString(p));
            if (m_paths.Count == 0) m_paths.Add(".");
        }

        public Template GetTemplate(string name, string encoding)
        {
            foreach (string folder in m_paths)
            {
                string file = Path.Combine(folder, name);
                if (File.Exists(file)) return new Template(name, File.ReadAllText(file, Encoding.GetEncoding(encoding)));
            }
            throw new FileNotFoundException("Unable to find resource '" + name + "'", name);
        }
    }
}
