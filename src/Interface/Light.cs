using System.Runtime.InteropServices;
using Game.Math;

namespace Game.Interface
{
    /// <summary>
    /// Stellt ein Graphikkartenseitiges Lichtobjekt bereit, das als Lichtquelle für 3 Dimensionale Objekte dient.
    /// Wird die Klasse dispose, wird auch das zugrundeliegende GrafikDevice-Lichtobjekt relased.
    /// </summary>
    public class Light
    {
        /// <summary>
        /// Enthält die Grundlegenden Lichtdaten einer GPU/Grafikkarten Seitigen Lichtquelle.
        /// </summary>
        public struct LightData
        {
            /// <summary>
            /// Gibt den Typ der Lichtquelle an.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public LightDataType Type;
            /// <summary>
            /// Gibt die Diffuse Farbe des Lichts an.
            /// </summary>
            public Vector4 Diffuse;
            /// <summary>
            /// Gibt die Specular Farbe des Lichts an.
            /// </summary>
            public Vector4 Specular;
            /// <summary>
            /// Gibt die Ambiente Farbe des Lichts an.
            /// </summary>
            public Vector4 Ambient;
            /// <summary>
            /// Gibt die Position des Punktlichts an.
            /// </summary>
            public Vector3 Position;
            /// <summary>
            /// Gibt die Richtung des Directionallichts an.
            /// </summary>
            public Vector3 Direction;
            /// <summary>
            /// Gibt die Range (Reichweite) des Punktlichts an.
            /// </summary>
            public float Range;
            /// <summary>
            /// Gibt die Attenuation (Abschwächung) 0 des Punktlichts an.
            /// </summary>
            public float Attenuation0;
            /// <summary>
            /// Gibt die Attenuation (Abschwächung) 1 des Punktlichts an.
            /// </summary>
            public float Attenuation1;
            /// <summary>
            /// Gibt die Attenuation (Abschwächung) 2 des Punktlichts an.
            /// </summary>
            public float Attenuation2;
            /// <summary>
            /// Gibt an, ob Shadowvolumes berechnet werden sollen.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool CalculateShadowVolumes;
        }
        /// <summary>
        /// Enthält die verschiedenen Lichtarten.
        /// </summary>
        public enum LightDataType
        {
            /// <summary>
            /// Stellt ein Punktlicht dar.
            /// </summary>
            PointLight = 1,
            /// <summary>
            /// Stellt ein Directionallicht dar.
            /// </summary>
            DirectionalLight = 2
        }

        #region DLLCode
        /// <summary>
        /// The native light functions. Each CallingConvention must match its export in
        /// Rendering.dll; GetLightData is declared Cdecl and the others StdCall.
        /// </summary>
        [DllImport(dllName: "Rendering.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int CreateLight();
        [DllImport(dllName: "Rendering.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void ReleaseLight(int lightId);
        [DllImport(dllName: "Rendering.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GetLightData(int lightId, ref LightData data);
        [DllImport(dllName: "Rendering.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void SetLightData(int lightId, ref LightData data);
        #endregion

        /// <summary>
        /// Kept as a field so it can be passed by ref to the native get and set calls.
        /// </summary>
        private LightData _Data;
        /// <summary>
        /// The handle the renderer gives out; every native call and ReleaseLight go through it.
        /// </summary>
        private int lightId;
        private bool isDisposed;

        /// <summary>
        /// Ruft den Status des Lichts auf der Graphikkarte ab oder legt ihn fest.
        /// </summary>
        public LightData Data
        {
            get
            {
                return _Data;
            }
            set
            {
                // Changes only the managed copy; the renderer sees it only after Commit.
                _Data = value;
            }
        }

        /// <summary>
        /// Aktualisiert den Status des Lichts auf der Graphikkarte.
        /// </summary>
        public void Commit()
        {
            // Sends the whole LightData struct to the renderer, overwriting every field there.
            SetLightData(lightId, ref _Data);
        }

        /// <summary>
        /// Ruft die Id der Lichtquelle ab.
        /// </summary>
        public int Id
        {
            get
            {
                return lightId;
            }
        }

        /// <summary>
        /// Initialisiert die Klasse.
        /// </summary>
        public Light()
        {
            // The native light is created first, then its default values are read, so Data starts
            // out matching the renderer.
            lightId = CreateLight();
            GetLightData(lightId, ref _Data);
        }

        /// <summary>
        /// Gibt diese instanz frei und löscht sie damit endgültig.
        /// </summary>
        ~Light()
        {
            // The finalizer still releases the native light if Dispose was never called.
            Dispose();
        }

        /// <summary>
        /// Gibt diese Instanz frei und bereinigt den verwendeten Speicher.
        /// </summary>
        public void Dispose()
        {
            // The lock and the isDisposed flag make ReleaseLight run at most once, even when
            // Dispose and the finalizer meet.
            lock (this)
            {
                if (isDisposed)
                    return;
                ReleaseLight(lightId);
                isDisposed = true;
            }
        }
    }
}
