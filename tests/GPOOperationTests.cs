/*
 * Exercises the static GPOOperation calls on the domain path, using the Domain, Gpo and Key that
 * GpoStore supplies. Each test uses its own value names or writes the values it reads, so it does
 * not depend on what another test left in the store. The tests check that values read back as
 * written, that a second write replaces the first, and that a deleted or never-written value reads
 * as null. They also check that IsGPOExisted finds only a GPO the store holds.
 */
using Xunit;

using static LBPSettingUI.Tests.GpoStore;

namespace LBPSettingUI.Tests
{
   /// <summary>
   /// GPOOperation on the domain branch, against a GPO store in a temporary folder.
   /// </summary>
   public class GPOOperationTests : IClassFixture<GpoStore>
   {
      public GPOOperationTests(GpoStore store)
      {
      }

      [Fact]
      public void WrittenValuesReadBackAndASecondWriteReplacesTheFirst()
      {
         Assert.True(GPOOperation.SetGPOData(Domain, Gpo, Key, "Printers", new[] { "a", "b" }));
         Assert.True(GPOOperation.SetStringGPOData(Domain, Gpo, Key, "Map", "<map/>"));
         // Writing Printers again must replace the first list, not add to it, so the read below
         // gives only c.
         Assert.True(GPOOperation.SetGPOData(Domain, Gpo, Key, "Printers", new[] { "c" }));

         string[] data;
         string text;
         GPOOperation.GetGPOData(Domain, Gpo, Key, "Printers", out data);
         GPOOperation.GetStringGPOData(Domain, Gpo, Key, "Map", out text);
         Assert.Equal(new[] { "c" }, data);
         Assert.Equal("<map/>", text);
         // For values that exist, both Specified getters must return true.
         Assert.True(GPOOperation.GetSpecifiedGPOData(Domain, Gpo, Key, "Printers", out data));
         Assert.True(GPOOperation.GetSpecifiedStringGPOData(Domain, Gpo, Key, "Map", out text));
      }

      [Fact]
      public void AllThreeLBPValuesAreWrittenReadAndDeleted()
      {
         Assert.True(GPOOperation.SetAllLBPGPOData(Domain, Gpo, Key, "<xml/>", new[] { "p1", "p2" }, new[] { "e1" }));
         // The second write uses different lengths and text, so the reads show that each of the
         // three values was replaced.
         Assert.True(GPOOperation.SetAllLBPGPOData(Domain, Gpo, Key, "<xml2/>", new[] { "p3" }, new[] { "e2", "e3" }));

         string[] data;
         string[] dataEx;
         string dataXML;
         ReadLBPValues(out data, out dataEx, out dataXML);
         Assert.Equal(new[] { "p3" }, data);
         Assert.Equal(new[] { "e2", "e3" }, dataEx);
         Assert.Equal("<xml2/>", dataXML);

         GPOOperation.DeleteAllLBPGPOData(Domain, Gpo, Key);
         ReadLBPValues(out data, out dataEx, out dataXML);
         Assert.Null(data);
         Assert.Null(dataEx);
         Assert.Null(dataXML);
      }

      [Fact]
      public void DeletingOneValueLeavesTheOthers()
      {
         GPOOperation.SetGPOData(Domain, Gpo, Key, "Gone", new[] { "x" });
         GPOOperation.SetGPOData(Domain, Gpo, Key, "Kept", new[] { "y" });

         // Only the named value is deleted; Kept, under the same key, must survive.
         GPOOperation.DeleteGPOData(Domain, Gpo, Key, "Gone");

         string[] gone;
         string[] kept;
         GPOOperation.GetGPOData(Domain, Gpo, Key, "Gone", out gone);
         GPOOperation.GetGPOData(Domain, Gpo, Key, "Kept", out kept);
         Assert.Null(gone);
         Assert.Equal(new[] { "y" }, kept);
      }

      [Fact]
      public void AValueNeverWrittenReadsAsNull()
      {
         string[] data;
         string text;
         GPOOperation.GetGPOData(Domain, Gpo, Key, "Never", out data);
         GPOOperation.GetStringGPOData(Domain, Gpo, Key, "Never", out text);
         Assert.Null(data);
         Assert.Null(text);
      }

      [Fact]
      public void IsGPOExistedFindsOnlyAGPOOfTheStore()
      {
         Assert.True(GPOOperation.IsGPOExisted(Domain, Gpo));
         // A GPO name the store does not hold gives false rather than an exception.
         Assert.False(GPOOperation.IsGPOExisted(Domain, "Ofice"));
      }
   }
}
