// The rules the jobs rest on: requirements, rating, the customer bag, the customer's lines, the stat letters,
// the mask's alpha test, the scale clamp, purchases and the music.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Attachments;
using Customer;
using Managers;
using Mask;
using TransformTool;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// These tests call the managers directly, without pointer events, but each still builds a Game
    /// so the scene's singletons are awake.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Stats pairs each requirement's direction with its value, in elegance, scare, humor
        /// order, so one assert can cover all three.
        /// </summary>
        private static IEnumerable<(bool MoreThan, float Value)> Stats(AttachmentNeededStats s) =>
            new[] { (s.moreThanElegance, s.elegance), (s.moreThanScare, s.scare), (s.moreThanHumor, s.humor) };

        /// <summary>
        /// Request builds a requirement from a direction and a threshold for each stat, in the same
        /// order as Stats.
        /// </summary>
        private static AttachmentNeededStats Request(bool moreElegance, float elegance, bool moreScare, float scare, bool moreHumor, float humor) =>
            new AttachmentNeededStats
            {
                moreThanElegance = moreElegance, elegance = elegance,
                moreThanScare = moreScare, scare = scare,
                moreThanHumor = moreHumor, humor = humor
            };

        [Fact]
        public void RequirementsStayInTheirGradeRangeWithAtLeastOneMoreThan()
        {
            using var game = new Game();
            var manager = AttachmentManager.Instance;
            // Each of the 200 iterations reseeds Random, so a failure can be replayed from its
            // seed alone.
            for (var seed = 0; seed < 200; seed++)
            {
                Random.InitState(seed);
                // Difficulty 45 keeps every value between 20 and 40, and at least one stat is
                // always a "more than".
                var middle = manager.GenerateCustomerRequirements(45);
                Assert.All(Stats(middle), s => Assert.InRange(s.Value, 20f, 40f));
                Assert.Contains(Stats(middle), s => s.MoreThan);
                // A "less than" on grade 0 is raised to 10.
                Assert.All(Stats(manager.GenerateCustomerRequirements(5)), s => Assert.True(s.MoreThan ? s.Value <= 10f : s.Value == 10f));
                // A "less than" on the top grade becomes "more than 40".
                Assert.All(Stats(manager.GenerateCustomerRequirements(100)), s => Assert.True(s.Value == 40f || s.Value == 50f && s.MoreThan));
            }
        }

        [Fact]
        public void MasksAreRatedZeroToFiveAgainstTheRequest()
        {
            using var game = new Game();
            var manager = AttachmentManager.Instance;
            var mask = manager.CreateNewMask();
            // The slot 0 feather is added straight to EquippedAttachments, without a drag, so only
            // its stats matter.
            mask.EquippedAttachments.Add(AttachmentManager.CreateAttachmentInstance(game.Scene.Slots[0].attachmentData));
            (bool, int) Rate(AttachmentNeededStats request)
            {
                // Rate stores the request on the manager first, since both checks read
                // currentlyNeededStats rather than taking it as an argument.
                manager.currentlyNeededStats = request;
                return (manager.DoesMaskMeetRequirements(mask, out _), manager.CalculateCustomerSatisfaction(mask, out _));
            }

            // The feather gives elegance 20, scare 0, humor 5; "more than" holds at equality, "less than" does not.
            Assert.Equal((true, 5), Rate(Request(true, 20f, false, 10f, true, 5f)));
            // Scare "less than 0" fails because 0 < 0 is false. One failed stat gives a rating of
            // 4.
            Assert.Equal((false, 4), Rate(Request(true, 20f, false, 0f, true, 5f)));
            // Elegance 20 does not reach 40, another single failure, so the rating is again 4.
            Assert.Equal((false, 4), Rate(Request(true, 40f, false, 10f, true, 5f)));
            // Elegance 20 < 10 fails, scare 0 < 10 holds and humor 5 ≥ 10 fails. Two failures give
            // a rating of 3.
            Assert.Equal((false, 3), Rate(Request(false, 10f, false, 10f, true, 10f)));
            mask.EquippedAttachments.Add(AttachmentManager.CreateAttachmentInstance(game.Scene.Slots[1].attachmentData));
            mask.EquippedAttachments.Add(AttachmentManager.CreateAttachmentInstance(game.Scene.Slots[2].attachmentData));
            // With all three slot attachments on the mask and "less than 0" on every stat, the
            // rating is 0.
            Assert.Equal((false, 0), Rate(Request(false, 0f, false, 0f, false, 0f)));
            // A null mask fails the requirements and rates 0 instead of throwing.
            Assert.Equal((false, 0), (manager.DoesMaskMeetRequirements(null, out _), manager.CalculateCustomerSatisfaction(null, out _)));
        }

        [Fact]
        public void EveryCustomerComesOnceBeforeARepeatAndNeverTwiceInARow()
        {
            using var game = new Game();
            // 60 picks make 20 blocks of three. Three distinct customers in every block means each
            // one comes once before any repeats.
            var picks = Enumerable.Range(0, 60).Select(_ => AttachmentManager.Instance.GetRandomCustomer()).ToList();
            for (var i = 0; i < picks.Count; i += 3)
            {
                Assert.Equal(3, picks.Skip(i).Take(3).Distinct().Count());
            }
            // Neighbours also differ across block borders, where a new round of the bag begins.
            Assert.All(Enumerable.Range(1, picks.Count - 1), i => Assert.NotSame(picks[i - 1], picks[i]));
        }

        [Fact]
        public void AnEmptyCustomerPoolWarnsAndGivesNoCustomer()
        {
            using var game = new Game();
            // The private customerPool is emptied through reflection.
            typeof(AttachmentManager).GetField("customerPool", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(AttachmentManager.Instance, new ScriptableCustomer[0]);
            Assert.Null(AttachmentManager.Instance.GetRandomCustomer());
            Assert.True(game.Logged("No customers in customer pool", LogType.Warning));
        }

        [Fact]
        public void TheHighestRequirementPicksTheLinesAndItsGradeTheSet()
        {
            using var game = new Game();
            // Each line names its stat and grade, so the returned text shows which set and grade
            // were chosen.
            DialogueSet Lines(string stat) => new DialogueSet
            {
                lowGradeLines = new List<string> { stat + " low" },
                midGradeLines = new List<string> { stat + " mid" },
                highGradeLines = new List<string> { stat + " high" }
            };
            var data = ScriptableObject.CreateInstance<ScriptableCustomer>();
            data.generalDialogueLines = new List<string> { "Hello" };
            (data.eleganceDialogue, data.scareDialogue, data.humorDialogue) = (Lines("elegance"), Lines("scare"), Lines("humor"));
            // Line re-runs Init on the same customer for each call and returns the first dialogue:
            // the general "Hello", a newline, then the chosen line.
            var customer = new GameObject("Customer").AddComponent<Customer.Customer>();
            string Line(float elegance, float scare, float humor)
            {
                customer.Init(data, new AttachmentNeededStats { elegance = elegance, scare = scare, humor = humor });
                return customer.GetInitialDialogue();
            }

            // Scare at 30 is the highest stat, and 30 lies in the mid grade.
            Assert.Equal("Hello\nscare mid", Line(10f, 30f, 20f));
            // On a tie the first stat in elegance, scare, humor order wins: all at 30 picks
            // elegance, and scare and humor at 30 picks scare.
            Assert.Equal(new[] { "elegance mid", "scare mid", "humor mid" }.Select(line => "Hello\n" + line),
                new[] { Line(30f, 30f, 30f), Line(10f, 30f, 30f), Line(10f, 10f, 30f) });
            // Grade edges: 25 is still low, 27 and 35 are mid, and 50 is high.
            Assert.Equal(new[] { "elegance low", "elegance mid", "elegance mid", "elegance high" }.Select(line => "Hello\n" + line),
                new[] { Line(25f, 0f, 0f), Line(27f, 0f, 0f), Line(35f, 0f, 0f), Line(50f, 0f, 0f) });
        }

        [Fact]
        public void StatLettersAndColoursFollowTheRequest()
        {
            using var game = new Game();
            var manager = AttachmentManager.Instance;
            var stats = game.Scene.Stats.transform;
            string Elegance(float points)
            {
                // CreateNewMask refreshes the stats panel, so the text read next reflects this
                // request against an empty mask.
                manager.currentlyNeededStats = Request(true, points, false, 10f, false, 0f);
                manager.CreateNewMask();
                return Game.Text(stats, "eleganceText");
            }

            // The letter moves up at 9.6 and at 49.5 but not at 49.4, so fractional points just
            // below a boundary can already count toward the next grade.
            Assert.Equal(new[] { "≥E", "≥D", "≥D", "≥C", "≥B", "≥A", "≥A", "≥S", "≥S" },
                new[] { 0f, 9.6f, 10f, 20f, 30f, 40f, 49.4f, 49.5f, 50f }.Select(Elegance));
            Color Colour(string text) => Game.Find(stats, text).GetComponent<TMPro.TextMeshProUGUI>().color;
            // Elegance "more than 10", scare "less than 10" and humor "less than 0" are set
            // against an empty mask. Only scare holds (0 < 10), so only scare is green, and humor
            // at 0 points reads "<E".
            Elegance(10f);
            Assert.Equal(new[] { Color.red, Color.green, Color.red }, new[] { Colour("eleganceText"), Colour("scareText"), Colour("humorText") });
            Assert.Equal("<E", Game.Text(stats, "humorText"));
        }

        [Fact]
        public void TheMaskTakesThePointerOnlyWhereItIsOpaque()
        {
            using var game = new Game();
            var mask = AttachmentManager.Instance.CreateNewMask();
            var filter = mask.GetComponent<ImageAlphaThreshold>();
            Vector2 centre = mask.transform.position;
            // An offset of (-190, -240) reaches a transparent corner of the mask's rect, and 260
            // above the centre lies outside the opaque area.
            var corner = centre + new Vector2(-190f, -240f);
            Assert.True(filter.IsRaycastLocationValid(centre, null));
            Assert.False(filter.IsRaycastLocationValid(corner, null));
            Assert.False(filter.IsRaycastLocationValid(centre + new Vector2(0f, 260f), null));

            // A threshold of 0 accepts every point, the corner included.
            filter.alphaThreshold = 0f;
            Assert.True(filter.IsRaycastLocationValid(corner, null));
            filter.alphaThreshold = 0.1f;
            var unreadable = new Texture2D(2, 2);
            // Apply with makeNoLongerReadable true locks the pixels, and with an unreadable sprite
            // the filter is expected to accept the corner.
            unreadable.Apply(false, true);
            mask.GetComponent<Image>().sprite = Sprite.Create(unreadable, new Rect(0f, 0f, 2f, 2f), Vector2.zero);
            Assert.True(filter.IsRaycastLocationValid(corner, null));
        }

        [Fact]
        public void ScalingStaysBetweenATenthAndThreeAndKeepsAFlip()
        {
            using var game = new Game();
            var attachment = AttachmentManager.CreateAttachmentInstance(game.Scene.Slots[0].attachmentData);
            var tool = attachment.transform.Find("TransformTool").GetComponent<TransformTool.TransformTool>();
            // The flip comes first, so the x scale is negative when the scale clamps are tested.
            tool.ApplyTransform(HandleType.FlipX, Vector2.zero, 0f);
            // A drag of (400, 100) pushes the scale to the upper limit of 3 while the flip is
            // kept, giving (-3, 3).
            tool.ApplyTransform(HandleType.Scale, new Vector2(400f, 100f), 0f);
            Assert.Equal((-3f, 3f), (attachment.transform.localScale.x, attachment.transform.localScale.y));
            // A drag of (-1000, 0) drops the scale to the lower limit of 0.1 while the flip is
            // kept, giving (-0.1, 0.1).
            tool.ApplyTransform(HandleType.Scale, new Vector2(-1000f, 0f), 0f);
            Assert.Equal((-0.1f, 0.1f), (attachment.transform.localScale.x, attachment.transform.localScale.y));
        }

        [Fact]
        public void AnItemIsBoughtOnceWithEnoughStarsAndTheTotalStays()
        {
            using var game = new Game();
            var shop = ShopManager.Instance;
            // Item 1 costs 3 stars, as the warning below states.
            var horns = shop.GetAvailableItems()[1];
            // The first part of PlayerStars is the total; only the second is spent.
            GameManager.Instance.PlayerStars.value = (5, 2);
            Assert.False(shop.CanAfford(horns));
            Assert.False(shop.TryPurchaseItem(horns));
            Assert.True(game.Logged("Not enough stars! Need 3, have 2", LogType.Warning));

            GameManager.Instance.PlayerStars.value = (5, 3);
            // The purchase spends all 3 stars to spend and leaves the total at 5.
            Assert.True(shop.TryPurchaseItem(horns));
            Assert.Equal((5, 0), GameManager.Instance.PlayerStars.value);
            GameManager.Instance.PlayerStars.value = (5, 5);
            // A second purchase is refused even with 5 stars to spend.
            Assert.False(shop.TryPurchaseItem(horns));
            Assert.True(game.Logged("Item already purchased!", LogType.Warning));
            Assert.Equal(2, shop.GetUnpurchasedItems().Count);

            // ResetPurchases makes all three items buyable again but refunds no stars.
            shop.ResetPurchases();
            Assert.Equal(3, shop.GetUnpurchasedItems().Count);
            Assert.Equal((5, 5), GameManager.Instance.PlayerStars.value);
        }

        [Fact]
        public void AHaltedTrackResumesWithoutSkipping()
        {
            using var game = new Game();
            var music = BackgroundMusicManager.Instance;
            var audio = music.GetComponent<AudioSource>();
            game.Wait(1f);
            music.PauseMusic();
            // While paused the clip neither plays nor moves on to Track 2.
            game.Wait(5f);
            Assert.Equal(("Track 1", false), (audio.clip.name, audio.isPlaying));
            music.UnpauseMusic();
            game.Wait(1f);
            // The time is rounded to a tenth. Track 1 resumes from 1.0 seconds, so after one more
            // second it stands at 2.0.
            Assert.Equal(("Track 1", 2f), (audio.clip.name, Mathf.RoundToInt(audio.time * 10f) / 10f));
            music.StopMusic();
            game.Wait(5f);
            Assert.Equal(("Track 1", false), (audio.clip.name, audio.isPlaying));
            // After a stop, PlayMusic restarts Track 1 from 0, so after half a second the time
            // reads 0.5.
            music.PlayMusic();
            game.Wait(0.5f);
            Assert.Equal(("Track 1", 0.5f), (audio.clip.name, Mathf.RoundToInt(audio.time * 10f) / 10f));
        }

        [Fact]
        public void WithATrackMissingTheMusicWarnsAndPlaysNothing()
        {
            using var game = new Game();
            Object.Destroy(BackgroundMusicManager.Instance.gameObject);
            // The frame lets the destroy take effect before a second manager is created.
            Engine.Frame();
            var music = new GameObject("Music").AddComponent<BackgroundMusicManager>();
            // Only track1 is assigned, through reflection on the private field, so the manager is
            // left with a track unassigned.
            typeof(BackgroundMusicManager).GetField("track1", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(music, AudioClip.Create("Track 1", 44100, 1, 44100, false));
            game.Wait(2f);
            Assert.True(game.Logged("Music tracks not assigned!", LogType.Warning));
            // With a track unassigned no clip is set at all, not even Track 1.
            Assert.Null(music.GetComponent<AudioSource>().clip);
        }
    }
}
