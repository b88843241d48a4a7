using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelraVel.Tests
{
    // The EWS stand-in's server folder, named by EWS_STANDIN_ROOT: each test starts it anew.
    static class Server
    {
        public const string Alice = "alice@pelravel.test";
        public const string Bob = "bob@pelravel.test";

        public static string Root => Environment.GetEnvironmentVariable("EWS_STANDIN_ROOT");

        public static void Reset()
        {
            if (Directory.Exists(Root))
            {
                Directory.Delete(Root, true);
            }
            Directory.CreateDirectory(Root);
            WriteUsers("secret");
        }

        public static void WriteUsers(string alicePassword)
        {
            File.WriteAllLines(Path.Combine(Root, "users.csv"), new[]
            {
                "Name,Email Address,Password",
                $"Alice,{Alice},{alicePassword}",
                $"Bob,{Bob},bobpass",
                $"Sam Stone,sam@pelravel.test,sampass",
            });
        }

        public static string Dir(params string[] parts) => Path.Combine(new[] { Root }.Concat(parts).ToArray());

        public static string FolderClass(params string[] parts) => File.ReadAllText(Path.Combine(Dir(parts), ".FolderClass"));

        // The items saved in a folder, each its XML file.
        public static XElement[] Items(params string[] parts) =>
            Directory.Exists(Dir(parts)) ? Directory.GetFiles(Dir(parts), "*.xml").Select(file => XElement.Load(file)).ToArray() : new XElement[0];

        public static string Temp(string name, string content)
        {
            string path = Path.Combine(Root, "..", Path.GetFileName(Root) + "-in", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }
    }
}
