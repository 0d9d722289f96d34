/*
 * Names the two game phases: serving a customer and making a mask.
 */
namespace Managers
{
    public enum GameState
    {
        Customer,
        MaskMaking
    }
}
