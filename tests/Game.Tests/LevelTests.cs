using System.IO;
using Balancity.LevelScript;
using UnityEngine;
using Xunit;

namespace Balancity.Tests
{
    public class LevelTests : EngineTest
    {
        [Fact]
        public void LevelStartPlaysWithManagersStartedAutosaveWrittenAndLevelScriptRunning()
        {
            LevelScene.Start(scene => LevelScene.Child(scene.Level, "Wait").AddComponent<WaitStep>().m_waitSeconds = 2.0f);

            Assert.True(File.Exists(Path.Combine(m_dataPath, "balance_autosave")));
            Assert.True(LogIndex("Next riot scheduled at") >= 0);
            Assert.True(LogIndex("Next robbery scheduled at") >= 0);
            Assert.True(LogIndex("Next earthquake scheduled at") >= 0);
            Assert.True(LogIndex("Run step Wait") >= 0);
            Assert.True(LevelScene.Button(BlockType.Residential).gameObject.activeSelf);
            Assert.True(EngineDriver.RunUntil(() => LogIndex("Finished Level Script!") >= 0, 3.0f));
            Assert.Empty(Errors());
        }
        [Fact]
        public void BuildingThroughTheHudCreatesTheBlockAtTheSnappedSpotAndRegistersIt()
        {
            LevelScene.Start();

            BaseBlock first = LevelScene.Build(BlockType.Residential, new Vector2(0.0f, 0.0f));
            BaseBlock second = LevelScene.Build(BlockType.Residential, new Vector2(1.05f, 0.0f));

            Assert.NotNull(first);
            Assert.NotNull(second);
            Assert.Equal(1.009f, second.transform.position.x, 3);
            Assert.Equal(2, LevelScene.MainLoop.GetBlockCount(BlockType.Residential));
            Assert.Empty(Errors());
        }
    }
}
