using System;
using System.IO;

using Xunit;

// The tests share one process-wide LBP_GPO_STORE and one display, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LBPSettingUI.Tests
{
   /// <summary>
   /// A GPO store in a temporary folder holding the domain "example.com" with the GPO "Office".
   /// </summary>
   public sealed class GpoStore : IDisposable
   {
      public const string Domain = "example.com";
      public const string Gpo = "Office";
      public const string Key = @"SOFTWARE\Policies\LBPSetting";

      private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

      public GpoStore()
      {
         string gpoFolder = Path.Combine(folder, Domain, Gpo);
         Directory.CreateDirectory(gpoFolder);
         File.WriteAllText(Path.Combine(gpoFolder, "id"), Guid.NewGuid().ToString());
         Environment.SetEnvironmentVariable("LBP_GPO_STORE", folder);
      }

      /// <summary>
      /// Reads the three LBP values of the store's GPO as the dialog's Load does.
      /// </summary>
      public static void ReadLBPValues(out string[] data, out string[] dataEx, out string dataXML)
      {
         GPOOperation.GetGPOData(Domain, Gpo, Key, "LBPSettingData", out data);
         GPOOperation.GetGPOData(Domain, Gpo, Key, "LBPSettingDataEx", out dataEx);
         GPOOperation.GetStringGPOData(Domain, Gpo, Key, "LBPSettingDataXML", out dataXML);
      }

      public void Dispose()
      {
         Directory.Delete(folder, true);
      }
   }
}
