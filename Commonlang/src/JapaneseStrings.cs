using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;

namespace Common.lang
{
    /// <summary>
    /// Static holder for the launcher's interface text, looked up by key. It has no constructor
    /// logic, so the dictionary below is built the first time any member of this type is used.
    /// </summary>
    public static class JapaneseStrings
    {

        /// <summary>
        /// Collection initializer entries go through Add, so a repeated key throws while the type
        /// initializes and makes every later lookup fail. Keep keys unique; they are matched
        /// case-sensitively. The indexer throws KeyNotFoundException for a key that is absent,
        /// while TryGetValue returns false instead. Values holding {0} or {1} are composite format
        /// strings for String.Format, and callers must pass at least that many arguments. For
        /// example, "UI.StatusBar.Version" with "1.2" and "4.0" gives "Launcher v1.2 / Runtime
        /// v4.0". A literal brace in a value would need doubling. "\n" starts a new line in
        /// multi-line messages. The field is public and not readonly, so other code can replace the
        /// whole table or change single entries at run time.
        /// </summary>
        public static Dictionary<string, string> Default = new Dictionary<string, string>(){
            { "Common.AppInfo.Title", "Kenshi Quickload Tool" },
            { "Common.AppInfo.Version", "Version {0}" },
            { "Common.AppInfo.RuntimeVersion", ".NET Framework Version {0}" },
            { "Common.AppInfo.Author", "Created by zennenex" },
            { "Common.AppInfo.Copyright", "Strawberry Lemur License" },
            { "Common.AppInfo.Link", "https://steamcommunity.com/workshop/filedetails/?id=3396985134" },
            { "Common.AppInfo.More", "" },
            { "Common.Button.About", "Info" },
            { "Common.Button.Reload", "Reload" },
            { "Launch", "Launch" },
            { "Common.Button.Quickload", "Quickload" },
            { "Common.Button.Back", "Back" },
            { "Common.Button.Load", "Load" },
            { "Common.Button.Save", "Save" },
            { "Common.Button.Debug", "Debug Kenshi" },
            { "Common.Button.UseKenshiLib", "Use KenshiLib" },
            { "Common.Button.CheckUpdate", "Update" },
            { "Common.Button.Visit", "Go to Site" },
            { "Common.MessageBox.Text.Error", "Error" },
            { "Common.MessageBox.Text.Exists", "Already Exists" },
            { "Common.MessageBox.Text.Restart", "Restart to apply the settings" },
            { "Common.MessageBox.Text.NoSave", "There is no saved game data" },
            { "Common.MessageBox.Button.Cancel", "Cancel" },
            { "Common.MessageBox.Button.Overwrite", "Overwrite" },
            { "Common.MessageBox.Button.Reload", "Restart" },
            { "Common.Message.Save.NotYet", "No Save Data\nPress Save to create" },
            { "Common.Message.Save.Exists", "{0}\n{1}" },
            { "Common.Message.Save.Saved", "{0} Saved" },
            { "Common.Message.Save.Overwrite", "Overwrite {0}?" },
            { "Common.Message.Save.NotFound", "Save Data not found" },
            { "Common.Message.Save.Fail", "Save Failed" },
            { "Common.Message.Load.Success", "{0} Loaded" },
            { "Common.Message.Load.Fail", "Load Failed" },
            { "Common.Message.About.Version", "Version" },
            { "Common.Message.About.AppVersion", "App: " },
            { "Common.Message.About.RuntimeVersion", "Runtime: " },
            { "Common.Message.About.Author", "Author" },
            { "Common.Message.About.Copyright", "Copyright" },
            { "Common.Message.About.Link", "Link" },
            { "Common.Message.Update.Checking", "Checking for Update..." },
            { "Common.Message.Update.Available", "Version {0} Available" },
            { "Common.Message.Update.NotAvailable", "No Updates" },
            { "Common.Message.Update.Updated", "{0} is latest" },
            { "Common.Message.Update.Failed", "Failed to check Update" },
            { "Common.Message.Launch.Title", "Select" },
            { "Common.Message.Launch.Text", "Select this mode" },
            { "Common.Message.Launch.Yes", "YES" },
            { "Common.Message.Launch.No", "NO" },
            { "Common.Message.Launch.Cancel", "Cancel" },
            { "UI.TabPage.Home", "Home" },
            { "UI.TabPage.Setting", "Setting" },
            { "UI.TabPage.Account", "Account" },
            { "UI.TabPage.Lang", "Language" },
            { "UI.Start", "Start" },
            { "UI.AutoStart", "Auto Start" },
            { "UI.SaveID", "Save id" },
            { "UI.Version", "Version" },
            { "UI.Arguments", "Arguments" },
            { "UI.Kenshi.Path", "Kenshi Path" },
            { "UI.Kenshi.Location", "Location" },
            { "UI.Options", "Options" },
            { "UI.AskForAdmin", "Ask for Admin" },
            { "UI.Nostrider", "NoStrider" },
            { "UI.NoBuildinAudio", "No Buildin Audio" },
            { "UI.IntermediateHeap", "Intermediate Heaps" },
            { "UI.UseKenshiLib", "Use KenshiLib" },
            { "UI.Setting.AutoReload", "Auto Reload" },
            { "UI.Account.UserName", "Username" },
            { "UI.Account.PassWord", "Password" },
            { "UI.Lang.Index", "Select Language" },
            { "UI.Message.Tip.Usage", "How to use" },
            { "UI.Message.Tip.Description",  "Usage: Launch Kenshi with F5 Autoload.\nManual: You can save / load using the buttons."},
            { "UI.Message.TroubleShoot.Current", "Current: {0}" },
            { "UI.Message.TroubleShoot.New", "New: {0}" },
            { "UI.Message.TroubleShoot.Hint", "Delete the save dat that is current <=> new." },

            { "UI.StatusBar.Version", "Launcher v{0} / Runtime v{1}" },
            { "UI.StatusBar.Autoload", "Autoload A" },
            { "UI.StatusBar.KenshiLib","KenshiLib new save format" },
            { "UI.StatusBar.KenshiObSE", "Loading KenshiOb" },
            { "UI.StatusBar.Nostrider","Kenshi Noidle(NoStrider)" },
            { "UI.StatusBar.Terran", "Terran = Mouse Mode" },
            { "UI.StatusBar.SaveID", "SaveID" },
            { "UI.StatusBar.Arguments", "Launch argument" },
            { "UI.StatusBar.Window", "Window mode" },
            { "UI.StatusBar.Mod", "Mod load feature" }
        };
    }
}
