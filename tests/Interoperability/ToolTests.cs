using System;
using Daldevel.Hub.Interoperability.Tool;
using Xunit;

namespace Daldevel.Tests.Interoperability
{
    public class ToolTests
    {
        private static readonly object[] Servers =
        {
            new { Name = "srv01", Port = 3389, Owner = new { First = "Ann", Last = "Lee" } },
            new { Name = "srv02", Port = 22, Tags = new object[] { new { K = "env" }, new { K = "os" }, "plain" } },
            42,
        };

        [Fact]
        public void JsonIsTheDefaultAndTheAnswerToAnExplicitNull()
        {
            var expected = "[{\"Name\":\"srv01\",\"Port\":3389,\"Owner\":{\"First\":\"Ann\",\"Last\":\"Lee\"}},"
                + "{\"Name\":\"srv02\",\"Port\":22,\"Tags\":[{\"K\":\"env\"},{\"K\":\"os\"},\"plain\"]},42]";

            Assert.Equal(expected, Tool.BuildResponse(Servers));
            Assert.Equal(expected, Tool.BuildResponse(Servers, null));
        }

        [Fact]
        public void CsvFlattensNestedObjectsAndArraysAndDropsWhatIsNoObject()
        {
            var lines = Tool.BuildResponse(Servers, "csv").Replace("\r\n", "\n").TrimEnd('\n').Split('\n');

            Assert.Equal(new[]
            {
                "Name,Port,Owner.First,Owner.Last,Tags0.K,Tags1.K",
                "srv01,3389,Ann,Lee,,",
                "srv02,22,,,env,os",
            }, lines);
        }

        [Theory]
        [InlineData("CSV")]
        [InlineData("xml")]
        public void AnUnknownOrWronglyCasedFormatGivesAnEmptyString(string format)
        {
            Assert.Equal(string.Empty, Tool.BuildResponse(Servers, format));
        }

        [Fact]
        public void AFlattenedNameThatClashesWithAPropertyThrows()
        {
            var clash = new object[] { new Newtonsoft.Json.Linq.JObject { ["a.b"] = 1, ["a"] = new Newtonsoft.Json.Linq.JObject { ["b"] = 2 } } };

            Assert.Throws<ArgumentException>(() => Tool.BuildResponse(clash, "csv"));
        }
    }
}
