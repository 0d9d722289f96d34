// One test a job, each played from the start's scene with pointer events and game time.
using System;
using System.Linq;
using Attachments;
using Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test builds its own Game inside a using block, so Dispose resets the engine before the
    /// next test. The engine state is static, and Game turns off parallel test runs for the whole
    /// assembly.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// This is the screen point the drag tests drop onto to equip an attachment. A pointer held
        /// here turns the dragged image white, which marks it as over the mask.
        /// </summary>
        private static readonly Vector2 MaskCentre = new Vector2(960f, 540f);

        [Fact]
        public void NewGameSlidesTheMenuAwayAndASecondOnlyWarns()
        {
            using var game = new Game();
            // Click sends the pointer click at the button's transform position and then runs one
            // frame, so the next asserts see the state before any game time passes.
            game.Click(game.Scene.NewGameButton);
            Assert.False(game.Scene.ContinueButton.gameObject.activeSelf);
            Assert.False(game.Scene.SubmitButton.gameObject.activeSelf);
            // The menu background stops taking raycasts at once, so clicks already pass through it
            // while it is still fading.
            Assert.False(game.Scene.MenuBackground.raycastTarget);
            // One second of game time is enough for the slide and the fade to finish. The menu
            // ends at y -1000 and the background alpha at 0.
            game.Wait(1f);
            Assert.Equal(-1000f, game.Scene.MainMenu.anchoredPosition.y);
            Assert.Equal(0f, game.Scene.MenuBackground.color.a);
            Assert.Equal((0, 0), GameManager.Instance.PlayerStars.value);
            Assert.True(game.Logged("Starting Customer Phase"));

            // Invoking onClick directly skips the pointer path and the frame, so this second
            // request reaches the first game while it is still running and is expected only to
            // warn.
            game.Scene.NewGameButton.onClick.Invoke();
            Assert.True(game.Logged("NewGame already in progress", LogType.Warning));

            // A new game while the first customer still walks in runs one loop, not two.
            GameManager.Instance.ResetGameRunningFlag();
            // With the running flag cleared, this invoke is not turned away. Counting the "Waiting
            // for continue button" log lines over the next three seconds catches a second loop,
            // because a second loop would log that line again.
            game.Scene.NewGameButton.onClick.Invoke();
            game.Wait(3f);
            Assert.Equal(1, game.Log.Count(line => line.Text.Contains("Waiting for continue button")));
        }

        [Fact]
        public void ACustomerSlidesInAndAsksForAMask()
        {
            using var game = new Game();
            // StartRound clicks New Game and waits three seconds, which is long enough for the
            // first customer to arrive and the Continue button to show.
            game.StartRound();
            var request = GameManager.Instance.CurrentCustomer.value;
            var customer = game.Scene.CustomerView.GetCustomerObject();
            // An anchored x of 0 means the customer's slide-in has finished.
            Assert.Equal(0f, ((RectTransform)customer.transform).anchoredPosition.x);
            // The dialogue text is two lines joined by a newline: a general line taken from the
            // customer's data, then a request line that must not be empty.
            var lines = Game.Text(customer.transform, "DialogueText").Split('\n');
            Assert.Contains(lines[0], request.scriptableCustomer.generalDialogueLines);
            Assert.NotEqual("", lines[1]);
            // With no stars the difficulty is 10, by the formula checked when the next customer
            // arrives. At that difficulty every requirement is expected to be 0 or 10.
            Assert.All(new[] { request.requirements.elegance, request.requirements.scare, request.requirements.humor }, v => Assert.True(v == 0f || v == 10f));
            foreach (var stat in new[] { "eleganceText", "scareText", "humorText" })
            {
                var text = Game.Find(game.Scene.Stats.transform, stat).GetComponent<TextMeshProUGUI>();
                // Each stat label is a comparison sign and a grade letter. With values of 0 or 10
                // the letter can only be E or D, since 0 shows E and 10 shows D in the letter rule
                // test.
                Assert.Matches("^(≥|<)[ED]$", text.text);
                // The colour is green where the current mask already meets that stat and red where
                // it does not.
                Assert.True(text.color == Color.red || text.color == Color.green);
            }
            Assert.Equal(1f, game.Scene.Stats.GetComponent<CanvasGroup>().alpha);
            Assert.True(game.Scene.ContinueButton.gameObject.activeSelf);
        }

        [Fact]
        public void ContinueBringsTheWorkbenchWithANewMask()
        {
            using var game = new Game();
            game.StartRound();
            var mask = game.ToWorkbench();
            // Each new mask is parented under the scene's MaskParent.
            Assert.Same(game.Scene.MaskParent, mask.transform.parent);
            Assert.StartsWith("Mask Base", mask.GetComponent<Image>().sprite.name);
            // On the workbench the stage sits at x -750; the swap test shows it at 620 for the
            // customer view.
            Assert.Equal(-750f, game.Scene.Stage.anchoredPosition.x);
            // Comparing the ToString output compares rounded text, so tiny float differences after
            // the move do not fail the assert.
            Assert.Equal(new Vector2(-400f, 200f).ToString(), ((RectTransform)game.Scene.Stats.transform).anchoredPosition.ToString());
            Assert.True(game.Scene.SubmitButton.gameObject.activeSelf);
            Assert.False(game.Scene.ContinueButton.gameObject.activeSelf);

            // Index 1 sets "Mask Base B". Index 2 is out of range, so the sprite stays as it was
            // and only a warning is logged.
            mask.SetMaskSprite(1);
            Assert.Equal("Mask Base B", mask.GetComponent<Image>().sprite.name);
            mask.SetMaskSprite(2);
            Assert.Equal("Mask Base B", mask.GetComponent<Image>().sprite.name);
            Assert.True(game.Logged("Invalid mask sprite index", LogType.Warning));
        }

        [Fact]
        public void AnAttachmentDroppedOnTheMaskIsEquippedAndElsewhereDestroyed()
        {
            using var game = new Game();
            game.StartRound();
            var mask = game.ToWorkbench();
            // Pressing on a slot creates a dragged copy of its attachment, and that copy becomes
            // the manager's CurrentlySelectedAttachment.
            game.Press(game.Scene.Slots[0].transform.position);
            var dragged = AttachmentManager.Instance.CurrentlySelectedAttachment.value;
            // Away from the mask the dragged image is tinted red. Once the pointer is over the
            // mask at MaskCentre it turns white again.
            game.Move(new Vector2(600f, 900f));
            Assert.Equal(Color.red, dragged.ObjectImage.color);
            game.Move(MaskCentre);
            Assert.Equal(Color.white, dragged.ObjectImage.color);
            // Releasing over the mask adds the attachment to EquippedAttachments and reparents it
            // under the mask's appliedAttachmentRoot.
            game.Release(MaskCentre);
            Assert.Equal(new[] { dragged }, mask.EquippedAttachments.ToArray());
            Assert.Same(mask.appliedAttachmentRoot, dragged.transform.parent);
            // The elegance bar grows as soon as the attachment is equipped; the slot 0 feather
            // gives elegance 20.
            Assert.True(Game.Find(game.Scene.Stats.transform, "eleganceCurrentBar").GetComponent<RectTransform>().sizeDelta.x > 0f);

            // The mask's rect corner is clear, so it does not count as the mask.
            game.Press(game.Scene.Slots[1].transform.position);
            var missed = AttachmentManager.Instance.CurrentlySelectedAttachment.value;
            // Relative to MaskCentre this point is (-185, -235), close to the corner offset (-190,
            // -240) that the alpha test rejects.
            game.Move(new Vector2(775f, 305f));
            game.Release(new Vector2(775f, 305f));
            // The engine's == on objects reports a destroyed object as null. Assert.Null compares
            // the plain reference and would not see this, so the test uses == instead.
            Assert.True(missed == null);
            Assert.Single(mask.EquippedAttachments);
        }

        [Fact]
        public void TheTransformToolMovesRotatesFlipsAndTakesAnAttachmentOffTheMask()
        {
            using var game = new Game();
            game.StartRound();
            var mask = game.ToWorkbench();
            // Equip order follows drop order. The slot 0 attachment dropped at the centre comes
            // first and is named feather; the slot 2 attachment dropped at (1000, 420) comes last
            // and is named nose.
            game.Drag(game.Scene.Slots[0].transform.position, MaskCentre);
            game.Drag(game.Scene.Slots[2].transform.position, new Vector2(1000f, 420f));
            var feather = mask.EquippedAttachments.First();
            var nose = mask.EquippedAttachments.Last();
            // Handle looks up a named child of the feather's own TransformTool, so each call reads
            // the handle's current position.
            Transform Handle(string name) => feather.transform.Find("TransformTool").Find(name);

            // A click on the feather selects it, which activates its handles and leaves the other
            // attachment's tool hidden.
            game.Click(new Vector2(950f, 550f));
            Assert.True(Handle("HandleMoveX").gameObject.activeInHierarchy);
            Assert.False(nose.transform.Find("TransformTool").gameObject.activeSelf);
            Assert.Equal(1010f, Handle("HandleMoveX").position.x);

            // The X-only handle drops the vertical part of the drag. The drag from x 1010 to x
            // 1050 moves the feather 40 along x, giving localPosition (40, 0, 0).
            game.Drag(Handle("HandleMoveX").position, new Vector2(1050f, 600f));
            Assert.Equal(new Vector3(40f, 0f, 0f).ToString(), feather.transform.localPosition.ToString());
            Vector2 centre = Handle("HandleRotate").parent.position;
            var arm = (Vector2)Handle("HandleRotate").position - centre;
            // Mapping the arm (x, y) to (-y, x) turns it a quarter turn counter-clockwise around
            // the pivot; for example (0, 60) becomes (-60, 0). The angle is expected to be 90, to
            // three decimals.
            game.Drag(centre + arm, centre + new Vector2(-arm.y, arm.x));
            Assert.Equal(90f, feather.transform.localRotation.z, 3);
            // The flip handle negates the x scale, from 1 to -1.
            game.Click(Handle("HandleFlipX"));
            Assert.Equal(-1f, feather.transform.localScale.x);
            // Hovering over the scale handle for 0.3 seconds grows the handle itself to 1.1 times
            // its size, without scaling the attachment.
            game.Move(Handle("HandleScale").position);
            game.Wait(0.3f);
            Assert.Equal(1.1f, Handle("HandleScale").localScale.x, 3);

            // A drag with the free move handle that ends off the mask, at (300, 900), takes the
            // feather off. The feather is destroyed and only the nose stays equipped.
            game.Drag(Handle("HandleMoveXY").position, new Vector2(300f, 900f));
            Assert.True(feather == null);
            Assert.Equal(new[] { nose }, mask.EquippedAttachments.ToArray());
        }

        [Fact]
        public void SubmitRatesTheMaskAndTheStarsReachTheCounter()
        {
            using var game = new Game();
            game.StartRound();
            var mask = game.ToWorkbench();
            game.Drag(game.Scene.Slots[0].transform.position, MaskCentre);
            // The rating is read from CalculateCustomerSatisfaction before Submit, and the later
            // asserts compare what the game shows against it.
            var rating = AttachmentManager.Instance.CalculateCustomerSatisfaction(mask, out _);
            game.Click(game.Scene.SubmitButton);
            // Six seconds covers the rating, the star animation and the customer's reply.
            game.Wait(6f);
            Assert.InRange(rating, 1, 5);
            // Both parts of PlayerStars start at 0 and rise by the rating. The first part is
            // TotalStars; the second is the part the shop spends.
            Assert.Equal((rating, rating), GameManager.Instance.PlayerStars.value);
            Assert.Equal(rating.ToString(), Game.Text(game.Scene.Counter.transform, "CurrentStars"));
            Assert.Equal($"/ {rating}", Game.Text(game.Scene.Counter.transform, "TotalStars"));
            Assert.True(game.Logged($"All {rating} stars completed animation"));
            var customer = GameManager.Instance.CurrentCustomer.value.scriptableCustomer;
            var answer = Game.Text(game.Scene.CustomerView.transform, "DialogueText");
            // A rating of 3 or more picks a satisfied line; anything lower picks an unsatisfied
            // one.
            Assert.Contains(answer, rating >= 3 ? customer.satisfiedLines : customer.unsatisfiedLines);
            Assert.True(game.Scene.ContinueButton.gameObject.activeSelf);
        }

        [Fact]
        public void ContinueSendsTheCustomerOffAndBringsTheNextAtTheNewDifficulty()
        {
            using var game = new Game();
            game.StartRound();
            var mask = game.ToWorkbench();
            game.Drag(game.Scene.Slots[0].transform.position, MaskCentre);
            game.Click(game.Scene.SubmitButton);
            game.Wait(6f);
            var first = GameManager.Instance.CurrentCustomer.value.scriptableCustomer;
            game.Click(game.Scene.ContinueButton);
            // After 1.5 seconds the mask is destroyed, the customer is cleared and the stats
            // panel's CanvasGroup has faded out.
            game.Wait(1.5f);
            Assert.True(mask == null);
            Assert.Null(GameManager.Instance.CurrentCustomer.value);
            Assert.Equal(0f, game.Scene.Stats.GetComponent<CanvasGroup>().alpha);
            game.Wait(2f);
            var next = GameManager.Instance.CurrentCustomer.value;
            // The next customer differs from the one before, which follows from the bag rule in
            // RuleTests.
            Assert.NotSame(first, next.scriptableCustomer);
            // The difficulty is 10 plus 5 per total star; for example, a rating of 4 gives 10 + 20
            // = 30.
            Assert.Equal(10 + 5 * GameManager.Instance.PlayerStars.value.TotalStars, GameManager.Instance.GetCurrentDifficulty());
            // Exactly two "Generated requirements" log lines are expected, one for each customer.
            Assert.Equal(2, game.Log.Count(line => line.Text.StartsWith("Generated requirements")));

            // A customer shown while the last one still fades out stays, fully visible.
            game.Scene.CustomerView.HideCustomer();
            // ShowCustomer is called 0.1 seconds into the fade-out, so it starts while the hide is
            // still running.
            game.Wait(0.1f);
            game.Scene.CustomerView.ShowCustomer(next.scriptableCustomer, next.requirements);
            game.Wait(0.6f);
            Assert.NotNull(game.Scene.CustomerView.GetCustomerObject());
            Assert.Equal(1f, game.Scene.CustomerView.GetComponent<CanvasGroup>().alpha);
        }

        [Fact]
        public void TheShopSellsWhatTheStarsAfford()
        {
            using var game = new Game();
            game.StartRound();
            // Four total stars and four to spend.
            GameManager.Instance.PlayerStars.value = (4, 4);
            game.Click(game.Scene.ShopButton);
            game.Wait(0.5f);
            var rows = Game.Find(game.Scene.ShopPanel.transform, "Items");
            // The panel holds one row per shop item, three here. Row 0 is the feather at 2 stars.
            Assert.Equal(3, rows.childCount);
            Assert.Equal(new[] { "Feather", "2 ★" }, new[] { Game.Text(rows.GetChild(0), "NameText"), Game.Text(rows.GetChild(0), "CostText") });
            Assert.Equal("A cut glass gem that catches the light.", Game.Text(rows.GetChild(2), "DescriptionText"));
            // With 4 stars to spend, the first two rows can be bought and the third cannot.
            Assert.Equal(new[] { true, true, false }, Enumerable.Range(0, 3).Select(i => rows.GetChild(i).Find("PurchaseButton").GetComponent<Button>().interactable));

            // Buying the feather spends 2 of the spendable stars while the total stays at 4.
            game.Click(rows.GetChild(0).Find("PurchaseButton"));
            Assert.Equal((4, 2), GameManager.Instance.PlayerStars.value);
            Assert.True(rows.GetChild(0).Find("PurchasedOverlay").gameObject.activeSelf);
            Assert.False(rows.GetChild(0).Find("PurchaseButton").GetComponent<Button>().interactable);
            // With 2 stars left the second row is no longer affordable, and the bought row stays
            // disabled behind its overlay.
            Assert.False(rows.GetChild(1).Find("PurchaseButton").GetComponent<Button>().interactable);

            // The shop is reopened only 0.1 seconds into closing, and the panel is still expected
            // to end up open.
            game.Click(game.Scene.CloseButton);
            game.Wait(0.1f);
            game.Click(game.Scene.ShopButton);
            game.Wait(0.5f);
            Assert.True(game.Scene.ShopPanel.activeSelf);
            game.Click(game.Scene.CloseButton);
            game.Wait(0.5f);
            Assert.False(game.Scene.ShopPanel.activeSelf);
        }

        [Fact]
        public void TheTwoTracksAlternateByThemselves()
        {
            using var game = new Game();
            var audio = BackgroundMusicManager.Instance.GetComponent<AudioSource>();
            // Select is lazy, so each Wait runs only when ToArray enumerates the sequence, in
            // order. Each wait is the gap to the next target time, so the samples fall at 1, 4, 9
            // and 12 seconds of engine time.
            var played = new[] { 1f, 4f, 9f, 12f }.Select(second =>
            {
                game.Wait(second - (float)Engine.Time);
                return audio.clip.name;
            });
            // The tracks alternate by themselves: Track 1 plays at 1 and 9 seconds, and Track 2 at
            // 4 and 12.
            Assert.Equal(new[] { "Track 1", "Track 2", "Track 1", "Track 2" }, played.ToArray());
            // A volume above 1 is clamped to 1.
            BackgroundMusicManager.Instance.SetVolume(2f);
            Assert.Equal(1f, audio.volume);
        }

        [Fact]
        public void QuitEndsTheApplication()
        {
            using var game = new Game();
            var quit = false;
            Action quitting = () => quit = true;
            Application.quitting += quitting;
            game.Click(game.Scene.QuitButton);
            // The handler is removed right after the click, so it does not stay on the static
            // quitting event.
            Application.quitting -= quitting;
            Assert.True(quit);
        }

        [Fact]
        public void SwapTogglesTheStateAndTheStageFollows()
        {
            using var game = new Game();
            game.StartRound();
            // Each Swap toggles the state, and the stage follows it within one second.
            game.Click(game.Scene.SwapButton);
            game.Wait(1f);
            Assert.Equal(GameState.MaskMaking, GameManager.Instance.GameState.value);
            Assert.Equal(-750f, game.Scene.Stage.anchoredPosition.x);
            game.Click(game.Scene.SwapButton);
            game.Wait(1f);
            Assert.Equal(GameState.Customer, GameManager.Instance.GameState.value);
            Assert.Equal(620f, game.Scene.Stage.anchoredPosition.x);
        }

        [Fact]
        public void TheDebugLayerLogsWhatLiesUnderTheClick()
        {
            using var game = new Game();
            // Before a round starts, a click on the debug corner logs no hit.
            game.Click(game.Scene.DebugCorner);
            Assert.False(game.Logged("Hit 0"));
            game.StartRound();
            game.Click(game.Scene.DebugCorner);
            Assert.True(game.Logged("Hit 0: DebugLayer"));
            Assert.True(game.Logged("First hit: DebugLayer"));
        }
    }
}
