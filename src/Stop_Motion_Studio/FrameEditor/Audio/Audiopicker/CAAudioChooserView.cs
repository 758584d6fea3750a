/*
 * Builds the clip list for one picker section and hands it to Prepare. Section 0 reads the
 * "soundfx" asset folder, section 1 reads the "music" asset folder, and section 2 reads the
 * project's files beginning with "record-"; any other section yields an empty list. Every source
 * passes its file names to GetAudioItemsInFolder, which keeps the m4a files, resolves each path,
 * builds a display name and sorts the list by that name. The constructor stores the project before
 * loading starts, because GetRecordings reads it.
 */
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using StopMotionStudio.FrameEditor;
using StopMotionStudio.Util;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System;
using static Stop_Motion_Studio.Util.CAIconProvider;

namespace Stop_Motion_Studio.FrameEditor.Audio.Audiopicker;

class CAAudioChooserView : CAAudioChooserViewBase
{
    private CAProject mProject;

    public CAAudioChooserView(CAProject project, string title, int section)
    {
        mProject = project;

        // Not awaited, so the constructor returns before any clip is loaded, and Prepare runs once
        // the awaited listing finishes.
        LoadAudioItemsAsync(section);
    }

    private async void LoadAudioItemsAsync(int section)
    {
        List<CAAudioClip> lAudioItems = new List<CAAudioClip>();
        // Sections 3 to 6, and any value not listed, keep the empty list, so Prepare still runs
        // and shows no rows.
        switch (section)
        {
            case 2: // recording
                lAudioItems = await GetRecordings();
                // Only the recordings section sets the empty-folder message.
                if (lAudioItems.Count == 0)
                {
                    GetNoMediaFoundView().SetInfoMessage(CAIcon.Microphone, "No Recordings yet.", "Recordings will appear here.");
                }
                break;
            case 0: // sound effects
                lAudioItems = await GetSoundEffects();
                break;
            case 1: // music 
                lAudioItems = await GetThemeMusic();
                break;
            case 3:
                break;
            case 4:
                break;
            case 5:
                break;
            case 6:
                break;
        }
        Prepare(lAudioItems);
    }

    private async Task<List<CAAudioClip>> GetSoundEffects()
    {
        var lFiles = CAFileManager.GetAllFilesInAssetFolder("soundfx");
        return await GetAudioItemsInFolder(lFiles, CAAudioClip.AudioClipType.SoundEffect);
    }

    private async Task<List<CAAudioClip>> GetThemeMusic()
    {
        var lFiles = CAFileManager.GetAllFilesInAssetFolder("music");
        return await GetAudioItemsInFolder(lFiles, CAAudioClip.AudioClipType.BackgroundMusic);
    }

    private async Task<List<CAAudioClip>> GetRecordings()
    {
        var lFiles = mProject.GetAllFilesStartsWidth("record-");
        return await GetAudioItemsInFolder(lFiles, CAAudioClip.AudioClipType.Recording);
    }

    private async Task<List<CAAudioClip>> GetAudioItemsInFolder(List<string> audioFiles, CAAudioClip.AudioClipType audioClipType)
    {
        List<CAAudioClip> lAudioFiles = new List<CAAudioClip>();

        foreach (string lAudioFile in audioFiles)
        {
            string lFile = lAudioFile;
            string lPath = null;

            // Names that don't end in "m4a" are skipped. Replace removes every ".m4a" in the name,
            // not only the ending.
            if (lFile.EndsWith("m4a"))
            {
                string lFileTitle = lFile.Replace(".m4a", "");

                // convert recording title to date
                string lBaseFileName = Path.GetFileNameWithoutExtension(lAudioFile);
                if (audioClipType == CAAudioClip.AudioClipType.Recording)
                {
                    // The check is on the base name without directory or extension, so listed
                    // files without the prefix are dropped here.
                    if (!lBaseFileName.StartsWith("record-"))
                    {
                        continue;
                    }
                    try
                    {
                        // The remainder after "record-" must be year, month, day, hour, minute and
                        // second joined by hyphens. If parsing fails, the exception is swallowed
                        // and the title stays the file name without ".m4a".
                        DateTime lParsedDate = DateTime.ParseExact(lBaseFileName.Replace("record-", ""), "yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture);
                        lFileTitle = $"{CALocalize.Localize("Record")} {CAUtil.FormatDate(lParsedDate)}";
                    }
                    catch (Exception) { }

                    lPath = mProject.GetFilePath(lAudioFile);
                }
                else
                {
                    // Asset clips resolve through the asset folder, and their file title is used
                    // as the localization key.
                    lPath = CAFileManager.GetAssetFile(lAudioFile);
                    lFileTitle = CALocalize.LocalizedString(lFileTitle);
                }

                // Name comes from lFileTitle, so recordings show the localized date title.
                CAAudioClip item = new CAAudioClip
                {
                    Name = lFileTitle,
                    FileName = lAudioFile,
                    Path = lPath,
                    Type = audioClipType
                };
                lAudioFiles.Add(item);
            }
        }

        // The ordinal comparison orders by character code, so uppercase sorts before lowercase.
        // Recordings sort by their formatted date text, which need not match time order.
        lAudioFiles.Sort(delegate (CAAudioClip lhs, CAAudioClip rhs) { return string.Compare(lhs.Name, rhs.Name, StringComparison.Ordinal); });
        return lAudioFiles;
    }
}
