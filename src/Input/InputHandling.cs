/*
 * Input update step; it only calls Mouse.Update.
 */
using System.Windows.Forms;

namespace Game.Input
{
    static class InputHandling
    {
        public static void Update()
        {
            Mouse.Update();
        }
    }
}
