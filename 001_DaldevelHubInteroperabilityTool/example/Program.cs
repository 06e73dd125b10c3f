/*
 * Builds two anonymous-typed server records of different shapes, one with a nested owner object
 * and one with an array of key/value tags, then prints Tool.Tool.BuildResponse for them as "json"
 * and then as "csv", with a blank line between.
 */
using System;

namespace Daldevel.Hub.Interoperability.Example
{
    public static class Program
    {
        public static void Main()
        {
            var servers = new object[]
            {
                new { Name = "srv01", Port = 3389, Owner = new { First = "Ann", Last = "Lee" } },
                new { Name = "srv02", Port = 22, Tags = new[] { new { Key = "env", Value = "prod" }, new { Key = "os", Value = "linux" } } },
            };

            Console.WriteLine(Tool.Tool.BuildResponse(servers, "json"));
            Console.WriteLine();
            Console.WriteLine(Tool.Tool.BuildResponse(servers, "csv"));
        }
    }
}
