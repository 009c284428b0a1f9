using System;
using System.Runtime.CompilerServices;

using Game.Math;

namespace Game.Input
{
    /// <summary>
    /// Stellt ein Mausobjekt dar.
    /// </summary>
    public static class Mouse
    {
        /// <summary>
        /// Enthält den Status des MausButtons
        /// </summary>
        public class MouseButtonState
        {
            /// <summary>
            /// Gibt an ob die linke Maustaste gedrückt ist.
            /// </summary>
            public bool Left { get; set; }
            /// <summary>
            /// Gibt an ob die mittlere Maustaste gedrückt ist.
            /// </summary>
            public bool Middle { get; set; }
            /// <summary>
            /// Gibt an ob die rechte Maustaste gedrückt ist.
            /// </summary>
            public bool Right { get; set; }
            /// <summary>
            /// Gibt die Position des Mauszeigers am Fenster an.
            /// </summary>
            public Vector2 Location { get; set; }
            /// <summary>
            /// Gibt den Unterschied der letzten Mausortung an.
            /// </summary>
            public Vector2 TemporaryLocationChange { get; set; }
            /// <summary>
            /// Gibt die Veränderung des scrollrads an.
            /// </summary>
            public float TemporaryMouseWheelChange { get; set; }
            /// <summary>
            /// Initialisiert die Klasse.
            /// </summary>
            public MouseButtonState()
            {
                Location = Vector2.Zero;
                TemporaryLocationChange = Vector2.Zero;
                TemporaryMouseWheelChange = 0f;
                Right = Left = Middle = false;
            }
        }
        /// <summary>
        /// Ruft den Maus-Info Objekt mit der AKtuellen Maussituation ab.
        /// </summary>
        public static MouseButtonState State = new MouseButtonState();

        /// <summary>
        /// Event, der ausgelöst wird, wenn sich die Maus Bewegt hat.
        /// </summary>
        public static event Action<Vector2, Vector2> MouseMove;
        /// <summary>
        /// Event, der ausgelöst wird, wenn am Rad der Maus gedreht wurde.
        /// </summary>
        public static event Action<float> MouseWheel;
        /// <summary>
        /// Löst den Event MouseMove aus und aktualisiert den Status des "State"-Objekts.
        /// </summary>
        /// <param name="location">Die neue, temporäre Position der Maus.</param>
        public static void OnMouseMove(Vector2 location)
        {
            // Moves add up until Mouse.Update clears them, so a handler sees the full movement
            // since the last Update.
            State.TemporaryLocationChange += location - State.Location;
            State.Location = location;
            if (MouseMove != null)
                MouseMove(State.Location, State.TemporaryLocationChange);
        }
        /// <summary>
        /// Löst den Event MouseWheel aus und aktualisiert den Status des "State"-Objekts.
        /// </summary>
        /// <param name="delta">Die Stärke des Scrolls.</param>
        public static void OnMouseWheel(float delta)
        {
            // Wheel turns add up until Update; the event gets only this call's delta.
            State.TemporaryMouseWheelChange += delta;
            if (MouseWheel != null)
                MouseWheel(delta);
        }
        /// <summary>
        /// Legt fest, ob folgende MausButtons gedrückt sind.
        /// </summary>
        /// <param name="left">Gibt true an, falls der linke Maus-Button gedrückt ist.</param>
        /// <param name="middle">Gibt true an, falls der mittlere Maus-Button gedrückt ist.</param>
        /// <param name="right">Gibt true an, falls der rechte Maus-Button gedrückt ist.</param>
        public static void OnMouseDown(bool left, bool middle, bool right)
        {
            // Only true arguments change a button; false leaves its state as it was.
            if (left)
                State.Left = true;
            if (right)
                State.Right = true;
            if (middle)
                State.Middle = true;
        }
        /// <summary>
        /// Legt fest, ob folgende MausButtons nicht mehr gedrückt sind.
        /// </summary>
        /// <param name="left">Gibt true an, falls der linke Maus-Button nicht mehr gedrückt ist.</param>
        /// <param name="middle">Gibt true an, falls der mittlere Maus-Button nicht mehr gedrückt ist.</param>
        /// <param name="right">Gibt true an, falls der rechte Maus-Button nicht mehr gedrückt ist.</param>
        public static void OnMouseUp(bool left, bool middle, bool right)
        {
            // Only true arguments release a button; false leaves it as it was.
            if (left)
                State.Left = false;
            if (right)
                State.Right = false;
            if (middle)
                State.Middle = false;
        }
        /// <summary>
        /// Setzt die temporären Statusobjekte des "State"-Objekts zurück.
        /// </summary>
        public static void Update()
        {
            // Should run once per frame after all readers; the running totals grow until then.
            State.TemporaryLocationChange = Vector2.Zero;
            State.TemporaryMouseWheelChange = 0f;
        }
    }
}
