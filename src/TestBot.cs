/*
 * Plays the game automatically in test input mode. It builds a fixed layout of blocks by selecting
 * build buttons and injecting simulated touches at world positions, mirrored left and right of x =
 * 0. Nested coroutines are yielded directly, so each step finishes before the next one starts.
 * Every click is moved up until it lands on an empty point, so new blocks stack on earlier ones.
 * Test input mode is turned off only after the whole sequence ends.
 */
using System.Collections;
using UnityEngine;

namespace Balancity
{
    public class TestBot : MonoBehaviour
    {
        void Start()
        {
            StartCoroutine(TestBotSequence());
        }

        IEnumerator TestBotSequence()
        {
            Debug.Log("Start bot sequence!");
            MonoSingleton<GameInput>.Instance.SetTestInputMode(true);

            // currentHeight stays at 1; the stacking height comes from GetValidWorldPos pushing
            // each click upward past occupied points.
            float currentHeight = 1.0f;

            // Three rows. Each row has three passes of trees at x = 2 to 6 in steps of 0.5 (nine
            // positions) plus residential, office and terrace blocks at fixed x, followed by power
            // plants at the center and at ±8.2.
            for (int row = 0; row < 3; row++)
            {
                for (int line = 0; line < 3; line++)
                {
                    for (float x = 2; x < 6.5f; x += 0.5f)
                    {
                        yield return CreateTwoMirrorBlocks(BlockType.Tree, x, currentHeight);
                    }

                    yield return CreateTwoMirrorBlocks(BlockType.Residential, 2.1f, currentHeight);
                    yield return CreateTwoMirrorBlocks(BlockType.Terrace, 2.1f, currentHeight);

                    yield return CreateTwoMirrorBlocks(BlockType.Office, 3.4f, currentHeight);
                    yield return CreateTwoMirrorBlocks(BlockType.Terrace, 3.4f, currentHeight);

                    yield return CreateTwoMirrorBlocks(BlockType.Residential, 4.7f, currentHeight);
                    yield return CreateTwoMirrorBlocks(BlockType.Terrace, 4.7f, currentHeight);

                    yield return CreateTwoMirrorBlocks(BlockType.Residential, 5.9f, currentHeight);
                    yield return CreateTwoMirrorBlocks(BlockType.Terrace, 5.9f, currentHeight);
                }

                yield return CreateCenterBlock(BlockType.PowerPlant, currentHeight);
                yield return CreateTwoMirrorBlocks(BlockType.PowerPlant, 8.2f, currentHeight);
                yield return CreateTwoMirrorBlocks(BlockType.PowerPlant, 8.2f, currentHeight);
            }

            MonoSingleton<GameInput>.Instance.SetTestInputMode(false);
        }

        IEnumerator CreateCenterBlock(BlockType blockType, float yPos)
        {
            yield return CreateBlock(blockType, 0, yPos);
        }

        IEnumerator CreateTwoMirrorBlocks(BlockType blockType, float xPos, float yPos)
        {
            yield return CreateBlock(blockType, xPos, yPos);
            yield return CreateBlock(blockType, -xPos, yPos);
        }

        IEnumerator CreateBlock(BlockType blockType, float xPos, float yPos)
        {
            HudToolButton button = MonoSingleton<HudBuildButtons>.Instance.GetToolButton(HudBuildButtons.ToolMode.BuildBlock, blockType);
            if (!button)
            {
                Debug.LogError("No button for " + blockType.ToString());
                yield break;
            }

            yield return new WaitForSeconds(0.2f);

            // If the button is disabled, a special building is placed at the center first and then
            // the original block is tried. If the special building's own button is disabled, the
            // block is skipped, which stops the chain there.
            if (!button.Enabled)
            {
                if (blockType == BlockType.SpecialBuilding)
                {
                    yield break;
                }

                yield return CreateCenterBlock(BlockType.SpecialBuilding, yPos);
                yield return new WaitForSeconds(0.2f);
            }

            if (!button.Selected)
            {
                button.Select();
                yield return new WaitForSeconds(0.2f);
            }

            Vector3 worldClickPos = GetValidWorldPos(xPos, yPos);
            yield return ClickWorldPos(0, worldClickPos);
            yield return new WaitForSeconds(0.1f);
        }

        private Vector3 GetValidWorldPos(float xPos, float yPos)
        {
            Collider2D[] cols = new Collider2D[1];
            // Checks for a collider at the point and moves up one unit while the point is
            // occupied. From y = 1, with blocks at 1 and 2, the click lands at y = 3. Past
            // MainLoop's HeightLimit it logs an error and returns the last height it tried.
            while (Physics2D.OverlapPointNonAlloc(new Vector2(xPos, yPos), cols) > 0)
            {
                yPos += 1.0f;
                if (yPos > MonoSingleton<MainLoop>.Instance.HeightLimit)
                {
                    Debug.LogError("Could not find a valid world pos below height limit at x=" + xPos);
                    break;
                }
            }

            return new Vector3(xPos, yPos, 0);
        }

        IEnumerator ClickWorldPos(int touchIdx, Vector3 worldClickPos)
        {
            // The main camera converts the point, and assigning to a Vector2 drops the screen
            // depth.
            Vector2 screenClickPos = Camera.main.WorldToScreenPoint(worldClickPos);
            yield return ClickScreenPos(touchIdx, screenClickPos);           
        }

        IEnumerator ClickScreenPos(int touchIdx, Vector2 screenClickPos)
        {
            // A press, then a release 0.1 seconds later at the same point. The injected touch uses
            // index 0.
            MonoSingleton<GameInput>.Instance.TestInput(0, true, screenClickPos);
            yield return new WaitForSeconds(0.1f);

            MonoSingleton<GameInput>.Instance.TestInput(0, false, screenClickPos);
        }
    }
}
