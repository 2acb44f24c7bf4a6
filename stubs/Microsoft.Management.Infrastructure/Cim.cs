// Stand-in for the local WMI service behind Microsoft.Management.Infrastructure, which Mono cannot run.
// It answers WQL from the folder named by CIM_REPOSITORY: namespace root\cimv2 is root/cimv2 there,
// class X is X.txt, holding instances as blocks of Name=Value lines (no '=': a null value).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Management.Infrastructure.Options
{
    public class DComSessionOptions
    {
        public TimeSpan Timeout { get; set; }
    }
}

namespace Microsoft.Management.Infrastructure
{
    public class CimProperty
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class CimInstance
    {
        public List<CimProperty> CimInstanceProperties { get; } = new List<CimProperty>();
    }

    public class CimSession : IDisposable
    {
        public void Dispose()
        {
        }

        /// <summary>
        /// Both arguments are ignored in this stub and no connection is made, unlike the real
        /// Create, which opens a session to the named computer.
        /// </summary>
        public static CimSession Create(string computerName, Options.DComSessionOptions options)
        {
            return new CimSession();
        }

        /// <summary>
        /// The query dialect is ignored in this stub, unlike the real method, which hands it to the
        /// service with the query.
        /// </summary>
        public IEnumerable<CimInstance> QueryInstances(string namespaceName, string queryDialect, string queryExpression)
        {
            Match m = Regex.Match(queryExpression, @"^select \* from (?:(meta_class) where __class = '(?<c>\w+)'|(?<c>\w+))$", RegexOptions.IgnoreCase);
            if (!m.Success)
                throw new InvalidOperationException("Invalid query: " + queryExpression);
            string cls = m.Groups["c"].Value;
            string file = Path.Combine(Environment.GetEnvironmentVariable("CIM_REPOSITORY"), namespaceName.Replace('\\', '/'), cls + ".txt");
            if (!File.Exists(file))
                throw new InvalidOperationException("Invalid class: " + cls);

            var instances = new List<CimInstance>();
            CimInstance current = null;
            foreach (string line in File.ReadAllLines(file))
            {
                if (line.Trim() == "")
                {
                    current = null;
                    continue;
                }
                if (current == null)
                    instances.Add(current = new CimInstance());
                int eq = line.IndexOf('=');
                current.CimInstanceProperties.Add(eq < 0 ? new CimProperty { Name = line }
                    : new CimProperty { Name = line.Substring(0, eq), Value = line.Substring(eq + 1) });
            }
            if (!m.Groups[1].Success)
                return instances;

            // The class definition: __CLASS, then each property name of its instances, with no default.
            var definition = new CimInstance();
            definition.CimInstanceProperties.Add(new CimProperty { Name = "__CLASS", Value = cls });
            foreach (string name in instances.SelectMany(i => i.CimInstanceProperties).Select(p => p.Name).Distinct())
                definition.CimInstanceProperties.Add(new CimProperty { Name = name });
            return new[] { definition };
        }
    }
}
