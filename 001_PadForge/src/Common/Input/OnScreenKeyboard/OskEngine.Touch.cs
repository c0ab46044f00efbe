namespace PadForge.Common.Input.OnScreenKeyboard;

public sealed partial class OskEngine
{
    /// <summary>
    /// Touch surface input for the grid and split styles. A finger on the surface points the
    /// focus at the key under it; a click of the surface types the key under that finger. The
    /// grid spans the whole surface; the split gives each board its own half, left and right.
    /// Fingers held when the keyboard opened stay inert until they lift and stop clicking.
    /// </summary>
    private void TickTouch(long now)
    {
        var touches = _pad.Touch ?? [];
        for (var i = 0; i < _touchClickWas.Length; i++)
        {
            var t = i < touches.Length ? touches[i] : default;
            var guarded = i < _touchGuard.Length && _touchGuard[i];
            var clicked = t.Click && !_touchClickWas[i];
            // A guarded click never counts as held, so lifting the guard gives no stale edge.
            _touchClickWas[i] = t.Click && !guarded;
            if (guarded || !t.Down) continue;

            var boards = Boards();
            if (boards.Length == 0) return;
            Focus f;
            OskBoard b;
            float x;
            if (Style == OskStyle.Split && boards.Length > 1)
            {
                // Each half of the surface is scaled to its own board: 0.75 is the middle of the right one.
                var right = t.X >= 0.5f;
                f = right ? RightFocus : LeftFocus;
                b = boards[right ? 1 : 0];
                x = right ? (t.X - 0.5f) * 2 : t.X * 2;
            }
            else
            {
                f = GridFocus;
                b = boards[0];
                x = t.X;
            }

            PointFocus(f, b, x, t.Y);
            if (clicked) Activate(FocusedKey(f, b), false);
        }
    }
}
