/*
 * Lists the transform tool handle kinds: moving, rotating, flipping and scaling.
 */
using UnityEngine;

namespace TransformTool
{
    public enum HandleType
    {
        MoveX,
        MoveY,
        MoveXY,
        Rotate,
        FlipX,
        Scale
    }
}
