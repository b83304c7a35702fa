/*
 * Exercises the converter that DtoConfigurator exposes. It reads JSON of any version as the latest
 * class and writes a DTO down to the version the server's table names. It also covers feature
 * checks, converter lookup and $type handling. The configurator's version table and feature list
 * are shared by the whole process. Tests that change them go through WithServerVersions or a
 * try/finally that restores them, and the collection keeps these tests from running alongside each
 * other.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Dto.Features;
using Xunit;

namespace Fennofen.Tests.Dto
{
    /// <summary>
    /// DtoConfigurator holds the process-wide feature list and version table, so these tests run
    /// one at a time and put back what they change.
    /// </summary>
    [CollectionDefinition(nameof(DtoConfigurator), DisableParallelization = true)]
    public class DtoConfiguratorCollection
    {
    }

    [Collection(nameof(DtoConfigurator))]
    public class DtoConverterTests
    {
        /// <summary>
        /// Taken once for the class. Every test uses this one converter, so only the configurator's
        /// table decides which version it writes.
        /// </summary>
        private static readonly VelbeRa.Fennofen.Dto.Processing.IDtoConverter Converter = DtoConfigurator.DtoConverter;

        /// <summary>
        /// Runs the action with the server's version of each named DTO, then restores the local table.
        /// </summary>
        private static void WithServerVersions(Dictionary<string, int> versions, Action action)
        {
            // Saves the current local version of just the names being overridden, so the finally
            // block can put exactly those back.
            var local = new Dictionary<string, int>();
            foreach (var name in versions.Keys)
            {
                local[name] = DtoConfigurator.GetConfiguration().DtoVersions[name];
            }

            DtoConfigurator.UpdateFeaturesList(new FeaturesList { DtoVersions = versions });
            try
            {
                action();
            }
            finally
            {
                // Runs in finally, so a failed assertion inside the action still restores the
                // table for later tests.
                DtoConfigurator.UpdateFeaturesList(new FeaturesList { DtoVersions = local });
            }
        }

        [Fact]
        public void OlderJsonIsReadAsLatestAndWrittenAtTheServersVersion()
        {
            // Version 2 JSON is upgraded to the latest version, 5. WorkspaceName, which the older
            // JSON lacks, comes out as "" and ChildItems as an empty list.
            var item = Converter.JsonToDto<ItemDTO>("{\"v\":2,\"Id\":7,\"Title\":\"Pump\",\"IsReadOnly\":true}");

            Assert.Equal(5, item.DtoVersion);
            Assert.Equal((7, "Pump", true, ""), (item.Id, item.Title, item.IsReadOnly, item.WorkspaceName));
            Assert.Empty(item.ChildItems);

            // With the server at version 3, the item is written at v3. IsReadOnly and an empty
            // WorkspaceName stay, and CanDelete and ChildItems are left out.
            WithServerVersions(new Dictionary<string, int> { ["VelbeRa.Fennofen.Dto.ItemDTO"] = 3 }, () =>
            {
                var json = JObject.Parse(Converter.DtoToJson(item));

                Assert.Equal(3, (int)json["v"]);
                Assert.Equal(7, (int)json["Id"]);
                Assert.True((bool)json["IsReadOnly"]);
                Assert.Equal("", (string)json["WorkspaceName"]);
                Assert.Null(json["CanDelete"]);
                Assert.Null(json["ChildItems"]);
            });
        }

        /// <summary>
        /// Map is Enabled, so it is on in either mode. Tags is Developer, so it is on only when
        /// developerMode is true. RTF is not in the list, so it is off.
        /// </summary>
        [Theory]
        [InlineData(Features.Map, false, true)]
        [InlineData(Features.Tags, false, false)]
        [InlineData(Features.Tags, true, true)]
        [InlineData(Features.RTF, false, false)]
        public void FeatureCheckerAnswersFromTheServersFeatureList(Features feature, bool developerMode, bool enabled)
        {
            DtoConfigurator.UpdateFeaturesList(new FeaturesList
            {
                Features = { new Feature(Features.Map, FeatureStatus.Enabled), new Feature(Features.Tags, FeatureStatus.Developer) }
            });
            try
            {
                Assert.Equal(enabled, new FeatureChecker(developerMode).IsEnabled(feature));
            }
            finally
            {
                // Puts back an empty feature list so later tests see no features.
                DtoConfigurator.UpdateFeaturesList(new FeaturesList());
            }
        }

        [Theory]
        [InlineData("{\"v\":9,\"Id\":7,\"CanDelete\":true}")]
        [InlineData("{\"Id\":7,\"CanDelete\":true}")]
        public void JsonOfAnUnknownOrMissingVersionIsReadAsTheLatest(string json)
        {
            // Both a version above the known ones (9) and a missing "v" are read at the latest
            // version, 5, and keep their fields.
            var item = Converter.JsonToDto<ItemDTO>(json);

            Assert.Equal((5, 7, true), (item.DtoVersion, item.Id, item.CanDelete));
        }

        [Fact]
        public void ATargetVersionAboveTheKnownOnesWritesTheLatest()
        {
            // A requested version of 12 is above every known one, so the output falls back to the
            // latest, 5.
            WithServerVersions(new Dictionary<string, int> { ["VelbeRa.Fennofen.Dto.ItemDTO"] = 12 }, () =>
                Assert.Equal(5, (int)JObject.Parse(Converter.DtoToJson(new ItemDTO { Id = 1 }))["v"]));
        }

        [Fact]
        public void ANewObjectCountsAsTheVersionOfItsClass()
        {
            var latest = new ItemDTO { Id = 1 };
            // An object already of the latest class comes back as the same instance, not a copy,
            // and reports version 5.
            Assert.Same(latest, Converter.ConvertToLatest<ItemDTO>(latest));
            Assert.Equal(5, latest.DtoVersion);

            // A V2 instance becomes a new latest ItemDTO. Its fields are kept and WorkspaceName
            // gets its "" default.
            var upgraded = Converter.ConvertToLatest<ItemDTO>(new ItemDTOV2 { Id = 2, IsReadOnly = true });
            Assert.Equal((5, 2, true, ""), (upgraded.DtoVersion, upgraded.Id, upgraded.IsReadOnly, upgraded.WorkspaceName));
        }

        [Fact]
        public void MissingFieldsOfOlderVersionsGetTheirDefaults()
        {
            // A v1 list is read at version 7 with the ItemType and WorkspaceId defaults. Each
            // nested column is upgraded on its own, to version 2 with the Text field type.
            var list = Converter.JsonToDto<ListDTO>("{\"v\":1,\"Id\":3,\"Columns\":[{\"v\":1,\"Label\":\"Name\"}]}");
            Assert.Equal((7, ItemType.Action, null), (list.DtoVersion, list.ItemType, list.WorkspaceId));
            Assert.Empty(list.ToolBarActionButtons);
            Assert.Equal((2, "Name", ItemFieldTypeDTO.Text), (list.Columns[0].DtoVersion, list.Columns[0].Label, list.Columns[0].FieldType));

            var response = Converter.JsonToDto<CompatibilityCheckResponse>("{\"v\":1,\"Success\":true,\"AuthenticationType\":\"Forms\"}");
            Assert.Equal((2, true, "Forms"), (response.DtoVersion, response.Success, response.AuthenticationType));
            // A response older than the feature list still gets an empty, non-null one.
            Assert.Empty(response.Features.Features);

            // Plain JsonConvert is used here, without the converter, and the result still reports
            // version 2 with ItemType defaulting to Action.
            var bookmark = JsonConvert.DeserializeObject<ItemBookmarkDataDTO>("{\"v\":1,\"ItemId\":4}");
            Assert.Equal((2, 4, ItemType.Action), (bookmark.DtoVersion, bookmark.ItemId, bookmark.ItemType));
        }

        [Fact]
        public void AnUpgradeKeepsWhatTheOlderVersionHas()
        {
            // The upgrade keeps the message text and fills the missing fields: ItemId becomes -1
            // and PageGuid becomes "".
            var feedback = Converter.JsonToDto<FeedbackMessageDto>("{\"v\":1,\"Messages\":[{\"v\":1,\"Message\":\"Saved\"}]}");
            Assert.Equal((2, -1, "Saved", ""), (feedback.DtoVersion, feedback.ItemId, feedback.Messages[0].Message, feedback.Messages[0].PageGuid));
        }

        [Fact]
        public void ADowngradedRequestCarriesItsParametersAtTheServersVersion()
        {
            // The nested parameter has its own version entry, so the downgrade is checked at both
            // levels. FennofenListId and Explanation exist only in the newer versions, so they
            // must disappear.
            var request = new ExecuteScriptRequest { ListId = 1, FennofenListId = "f1", Parameters = { new ScriptParameterDTO { ParameterId = "p", IsRequired = true, Explanation = "why" } } };
            var server = new Dictionary<string, int> { ["VelbeRa.Fennofen.Dto.ExecuteScriptRequest"] = 2, ["VelbeRa.Fennofen.Dto.ScriptParameterDTO"] = 2 };

            WithServerVersions(server, () =>
            {
                var json = JObject.Parse(Converter.DtoToJson(request));
                var parameter = json["Parameters"][0];

                Assert.Equal((2, 1), ((int)json["v"], (int)json["ListId"]));
                Assert.Null(json["FennofenListId"]);
                Assert.Equal((2, "p", true), ((int)parameter["v"], (string)parameter["ParameterId"], (bool)parameter["IsRequired"]));
                Assert.Null(parameter["Explanation"]);
            });
        }

        [Theory]
        [InlineData(typeof(ItemDTOV3), typeof(ItemDTO), 5)]
        [InlineData(typeof(AttachmentBookmarkDataDTO), null, 0)]
        public void EachFamilyClassFindsItsConverterAndNoOtherTypeDoes(Type type, Type latest, int version)
        {
            // A null converter makes both `?.` lookups null, so that case expects null and 0.
            var converter = Converter.GetConverter(type);

            // ItemDTOV3 belongs to the ItemDTO family, whose latest version is 5.
            // AttachmentBookmarkDataDTO has no converter.
            Assert.Equal(latest, converter?.Latest);
            Assert.Equal(version, converter?.Version ?? 0);
        }

        [Fact]
        public void TypeNamesAreWrittenAsTheLatestClassAndOnlyDataTypesAreRead()
        {
            // The Data object is a V2 instance, yet its $type names the latest ItemDTO class.
            var json = Converter.JsonSerialize(new ExecuteScriptResponse { Data = new ItemDTOV2 { Id = 1 } });
            Assert.StartsWith("VelbeRa.Fennofen.Dto.ItemDTO,", (string)JObject.Parse(json)["Data"]["$type"]);

            // A $type outside the DTO types is refused with a JsonSerializationException instead
            // of being created.
            Assert.Throws<JsonSerializationException>(() => Converter.JsonDeserialize<ExecuteScriptResponse>(
                "{\"Data\":{\"$type\":\"System.IO.DirectoryInfo, System.Private.CoreLib\",\"originalPath\":\"/\"}}"));
        }
    }
}
