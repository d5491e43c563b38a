using System.Collections.Generic;
using System.IO;
using System.Reflection;
using AndroidTransfer.Utilities;
using ToolsHelper.Plist;
using ToolsHelper.Tool;
using Xunit;

namespace AndroidTransfer.Tests
{
    public class SettingsTests : AppDataFolder
    {
        /// <summary>
        /// The private static singleton. Setting it to null makes the next GetInstance load from
        /// disk, as after a restart.
        /// </summary>
        private static readonly FieldInfo settingInstance = typeof(SettingModel).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static);

        public override void Dispose()
        {
            // Cleared so the next test does not start with this test's options.
            settingInstance.SetValue(null, null);
            base.Dispose();
        }

        [Fact]
        public void TransferOptionsAreReadBackAfterARestartBesideTheExportLocation()
        {
            // The export settings file must lie under Root, or the test would write the user's own
            // file.
            Assert.StartsWith(Root, CommonTools.GetExportSettingConfig());
            string exportFolder = Path.Combine(Root, "Exports");
            RecoverySingle.CreateInstence().WirteExportLocalToConfig(exportFolder);

            // The options are saved after the export location was written. A save that dropped the
            // location would fail the last assert.
            settingInstance.SetValue(null, null);
            SettingModel options = SettingModel.GetInstance();
            options.IsKeepSourceDate = true;
            options.IsExportAppOnlyToPC = false;
            options.SetImportImageSize = "1280";
            options.SaveSettings();

            // The next start reads the options again, and the export location is still there.
            settingInstance.SetValue(null, null);
            SettingModel read = SettingModel.GetInstance();
            Assert.True(read.IsKeepSourceDate);
            Assert.False(read.IsExportAppOnlyToPC);
            Assert.Equal("1280", read.SetImportImageSize);
            // Not set here, so it reads as its default.
            Assert.Equal("40s", read.SetImportRingtoneLength);
            RecoverySingle export = new RecoverySingle();
            export.InitRecoveryConfig();
            Assert.Equal(exportFolder, export.ExportPath);
        }

        [Fact]
        public void ExportFormatsAndBackupFolderComeFromTheExportSettings()
        {
            // The keys the export settings window saves.
            string backupFolder = Path.Combine(Root, "Backups", "new");
            PListReadWrite.writeBinary(new Dictionary<string, object>
            {
                { BackupDisplayNode.Contacts.ToString(), ".vcf" },
                { BackupDisplayNode.Message.ToString(), ".txt" },
                { BackupDisplayNode.CallHistory.ToString(), "Outlook" },
                { BackupDisplayNode.Note.ToString(), ".doc" },
                { "isOpenExportFolder", false },
                { "BackupPath", backupFolder },
            }, CommonTools.GetExportSettingConfig());

            RecoverySingle export = new RecoverySingle();
            export.InitRecoveryConfig();
            Assert.Equal(".vcf", export.GetRecoveryFormatText(BackupDisplayNode.Contacts));
            Assert.Equal(".txt", export.GetRecoveryFormatText(BackupDisplayNode.Message));
            Assert.Equal("Outlook", export.GetRecoveryFormatText(BackupDisplayNode.CallHistory));
            // An unknown format is written as HTML; a category not saved takes its default.
            Assert.Equal(".html", export.GetRecoveryFormatText(BackupDisplayNode.Note));
            Assert.Equal(".csv", export.GetRecoveryFormatText(BackupDisplayNode.Calendar));
            Assert.False(export.OpenExportFolder);
            // A backup folder that is not there yet is made.
            Assert.Equal(backupFolder, export.BackupPath);
            Assert.True(Directory.Exists(backupFolder));
        }
    }
}
