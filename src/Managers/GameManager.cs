using UnityEngine;
using UnityEngine.Rendering;
using Customer;

namespace Managers
{
    /// <summary>
    /// Runs before default-order scripts, so this instance already exists when their Awake or Start
    /// asks for it.
    /// </summary>
    [DefaultExecutionOrder(-100)]
    public class GameManager : Singleton<GameManager>
    {
        public Observable<GameState> GameState = new (Managers.GameState.Customer);
        // Item1 = Total stars earned (never decreases), Item2 = Star balance (can be spent)
        public Observable<(int TotalStars, int AvailableStars)> PlayerStars = new ((0, 0));
        public Observable<CustomerRequest> CurrentCustomer = new (null);

        private bool _isGameRunning = false;

        public void NewGame()
        {
            // Repeated menu clicks cannot start a second game loop. ResetGameRunningFlag has to be
            // called before another game can start.
            if (_isGameRunning)
            {
                Debug.LogWarning("[GameManager] NewGame already in progress, ignoring duplicate call");
                return;
            }
            
            _isGameRunning = true;
            
            // Reset game state
            CurrentCustomer.value = null;
            AttachmentManager.Instance.ResetMask();
            GameState.value = Managers.GameState.Customer;
            
            // Reset player progress
            PlayerStars.value = (0, 0);
            
            // Start the game loop
            GameFlowManager.Instance.SetupNewGame();
            GameFlowManager.Instance.StartGameLoop();
        }

        public void SetGameState(Managers.GameState newState)
        {
            // Setting the same state again is skipped, so state listeners and their tweens are not
            // restarted.
            if (GameState.value == newState) return;
            GameState.value = newState;
        }

        public void SwapGameState()
        {
            var newState = GameState.value == Managers.GameState.Customer 
                ? Managers.GameState.MaskMaking 
                : Managers.GameState.Customer;
            SetGameState(newState);
        }

        /// <summary>
        /// Clears the running flags, allowing new games to start
        /// </summary>
        public void ResetGameRunningFlag()
        {
            _isGameRunning = false;
            if (GameFlowManager.HasInstance)
            {
                // Both flags are cleared together, so the next NewGame can start the loop again.
                GameFlowManager.Instance.ResetGameLoopFlag();
            }
        }

        public void QuitApplication()
        {
            Application.Quit();
        }

        /// <summary>
        /// Calculates difficulty based on stars. Each star adds 5 points to starting difficulty of 10.
        /// </summary>
        public int GetCurrentDifficulty()
        {
            const int baseDifficulty = 10;
            const int difficultyPerStar = 5;
            // Difficulty uses the lifetime total, so spending stars in the shop never lowers it.
            // For example, 4 stars give 10 + 20 = 30.
            return baseDifficulty + (PlayerStars.value.TotalStars * difficultyPerStar);
        }
    }
}
