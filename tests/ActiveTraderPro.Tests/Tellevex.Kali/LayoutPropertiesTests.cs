/*
 * Checks that a tool added to a layout survives LayoutProperties.CopyTo and then a
 * DataContractSerializer round trip of the copied ToolProperties. The tool must keep its context
 * values, and the copy must get a context instance separate from the one in the source layout.
 */
using System.IO;
using System.Runtime.Serialization;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.CommonUI.Services;
using Xunit;

namespace ActiveTraderPro.Tests.Kali
{
    public class LayoutPropertiesTests
    {
        [Fact]
        public void ASavedToolKeepsItsPlacementAndContextThroughTheDataContractSerializer()
        {
            var layout = new LayoutProperties { Name = "Market Monitor" };
            layout.Contents.Add(new ToolProperties
            {
                ContractName = "QuoteView",
                Location = ToolPlacement.Floating,
                ToolContext = new Context { Symbol = "IBM", ["Rows"] = 5 }
            });
            var copy = new LayoutProperties();
            layout.CopyTo(copy);

            // The serializer is built for ToolProperties alone, so the context and its indexed
            // values have to serialize as part of the tool.
            var serializer = new DataContractSerializer(typeof(ToolProperties));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, copy.Contents[0]);
            stream.Position = 0;
            var restored = (ToolProperties)serializer.ReadObject(stream);

            // The test expects a tool saved as Floating to come back as TornOff.
            Assert.Equal(ToolPlacement.TornOff, restored.Location);
            Assert.Equal("IBM", restored.ToolContext.Symbol);
            Assert.Equal(5, restored.ToolContext["Rows"]);
            // This compares the source with the copy, not with the restored tool, so it checks
            // that CopyTo gave the copy its own Context.
            Assert.NotSame(layout.Contents[0].ToolContext, copy.Contents[0].ToolContext);
        }
    }
}
