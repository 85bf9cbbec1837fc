/*
 * Checks the metadata extender as the platform uses it: the display name, the seven imports each
 * wrapping one record of the same id, the field order of the last import, a 48-pixel icon and a
 * single reader option. It also checks that PermittedImports throws until ConnectorSettings is set
 * and returns a fresh list on each read. The last test checks that the meta document is cached per
 * SystemId and reloads only when a different id is assigned.
 */
using System;
using System.Linq;
using Realisable.Utils.DTO;
using Xunit;

namespace ObviNo.Connectors45.Cisco.Tests
{
    /// <summary>
    /// The metadata job as the platform drives PullMetaExtender.
    /// </summary>
    public class MetaTests
    {
        [Fact]
        public void MetaExtenderListsTheSevenImportsWithTheirFieldsIconAndReaderOption()
        {
            // Only SystemId is set, which is enough for every meta member checked below.
            PullMetaExtender metaExtender = new PullMetaExtender() { ConnectorSettings = new SystemConnectorDTO() { SystemId = 1 } };

            Assert.Equal("Cisco Reader", metaExtender.PrettifiedConnectorName("en"));
            var imports = metaExtender.PermittedImports;
            // The whole sequence is compared, so the import ids must come back in exactly this
            // order.
            Assert.Equal(new[] { "Customer", "DataDetail", "Device", "RatePlan", "SIMCard", "SMSDetail", "VoiceDetail" }, imports.Select(i => i.Id));
            // Each import holds exactly one record with the import's own id; Single throws if
            // there are none or several.
            Assert.All(imports, i => Assert.Equal(i.Id, i.Records.Single().Id));
            // The last import, VoiceDetail, must list these nine fields in this order.
            Assert.Equal(new[] { "ICCID", "CycleStartDate", "DeviceID", "Customer", "RatePlan", "Zone", "PlanType", "IncludedMode", "VoiceVolume" },
                imports.Last().Records[0].Fields.Select(f => f.Id));
            // The bitmap is disposable, so the using block releases it after the size checks.
            using (var icon = metaExtender.ConnectorBitmap)
            {
                Assert.Equal(48, icon.Width);
                Assert.Equal(48, icon.Height);
            }
            // There must be exactly one reader option; TestService.Initialise uses the same single
            // id to pass the cycle start date.
            Assert.Equal("OptionCycleStartDate", metaExtender.GetReaderOptions("en").Single().Id);
        }

        [Fact]
        public void PermittedImportsNeedConnectorSettingsAndAreACopy()
        {
            PullMetaExtender metaExtender = new PullMetaExtender();
            // Without ConnectorSettings the getter throws rather than returning an empty list.
            Assert.Throws<InvalidOperationException>(() => metaExtender.PermittedImports);

            metaExtender.ConnectorSettings = new SystemConnectorDTO() { SystemId = 1 };
            // Clearing the returned list leaves the next read at seven imports, so each read hands
            // out its own copy.
            metaExtender.PermittedImports.Clear();
            Assert.Equal(7, metaExtender.PermittedImports.Count);
        }

        [Fact]
        public void MetaDocumentReloadsOnlyWhenTheSystemChanges()
        {
            PullMetaExtender metaExtender = new PullMetaExtender() { ConnectorSettings = new SystemConnectorDTO() { SystemId = 1 } };
            var first = metaExtender.MetaDataDocument;

            // A new settings object with the same SystemId keeps the cached document, so the cache
            // follows the id, not the object instance.
            metaExtender.ConnectorSettings = new SystemConnectorDTO() { SystemId = 1 };
            Assert.Same(first, metaExtender.MetaDataDocument);
            metaExtender.ConnectorSettings = new SystemConnectorDTO() { SystemId = 2 };
            Assert.NotSame(first, metaExtender.MetaDataDocument);
        }
    }
}
