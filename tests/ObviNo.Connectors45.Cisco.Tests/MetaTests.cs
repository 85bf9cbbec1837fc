using System;
using System.Linq;
using ObviNo.Connectors45.Cisco;
using Realisable.Utils.DTO;
using Xunit;

namespace ObviNo.Connectors45.Cisco.Tests
{
    public class MetaTests
    {
        [Fact]
        public void PermittedImportsBeforeConnectorSettingsThrows()
        {
            Assert.Throws<InvalidOperationException>(() => new PullMetaExtender().PermittedImports);
        }

        [Fact]
        public void Icon()
        {
            using (var bmp = new PullMetaExtender().ConnectorBitmap) Assert.Equal(48, bmp.Width);
        }
    }
}
