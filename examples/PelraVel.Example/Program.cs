using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PelraVel.Example
{
    /// <summary>
    /// Does a host program's part, as a late-bound COM client does it: creates the PelraVel object,
    /// then for each line of the file named as the argument calls the IPelraVel member named first
    /// on the line, by name, with the arguments that follow, separated by '|'. Trailing optional
    /// parameters left out take their defaults.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            object pelraVel = new StellarAppObject();
            foreach (string line in File.ReadAllLines(args[0]).Where(line => line.Trim().Length > 0))
            {
                string[] parts = line.Split('|');
                MethodInfo member = typeof(IPelraVel).GetMethod(parts[0]);
                object[] arguments = member.GetParameters()
                    .Select((parameter, i) => i + 1 < parts.Length ? Convert.ChangeType(parts[i + 1], parameter.ParameterType, CultureInfo.InvariantCulture) : parameter.DefaultValue)
                    .ToArray();
                object result = member.Invoke(pelraVel, arguments);
                Console.WriteLine(line + " -> " + (member.ReturnType == typeof(void) ? "done" : result ?? "null"));
            }
        }
    }
}
