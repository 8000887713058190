// Saved-game client of the Google Play Games stand-in: each saved game is a file in
// PlayGamesStandIn.SavedGamesFolder; every request answers on the next frame.
using System;
using System.IO;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

namespace GooglePlayGames
{
    internal sealed class FileSavedGameClient : ISavedGameClient
    {
        public void OpenWithAutomaticConflictResolution(string filename, DataSource source,
            ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            var metadata = new Metadata(filename);
            ServiceFrames.NextFrame(() => callback(SavedGameRequestStatus.Success, metadata));
        }

        /// <summary>Answers the saved bytes, or none when the game was never committed.</summary>
        public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
        {
            string path = PathOf(metadata);
            byte[] data = File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
            ServiceFrames.NextFrame(() => completedCallback(SavedGameRequestStatus.Success, data));
        }

        /// <summary>Writes the bytes; the metadata update (description, time, cover) is not kept.</summary>
        public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            Directory.CreateDirectory(PlayGamesStandIn.SavedGamesFolder);
            File.WriteAllBytes(PathOf(metadata), updatedBinaryData);
            ServiceFrames.NextFrame(() => callback(SavedGameRequestStatus.Success, metadata));
        }

        private static string PathOf(ISavedGameMetadata metadata)
        {
            return Path.Combine(PlayGamesStandIn.SavedGamesFolder, ((Metadata)metadata).Filename);
        }

        private sealed class Metadata : ISavedGameMetadata
        {
            internal Metadata(string filename)
            {
                Filename = filename;
            }

            internal string Filename { get; }
        }
    }
}
