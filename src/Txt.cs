/*
 * Chooses between a Spanish and an English string, Spanish only when the game's selected language
 * is Spanish. The answer is cached and checked again at most every three seconds of real time.
 */
using UnityEngine;

namespace Inventario {
    /// <summary>
    /// Idioma del juego para los rótulos y mensajes que escribe el mod: español si la
    /// localización está en Spanish y en inglés para el resto de idiomas.
    /// </summary>
    internal static class Txt {
        private static bool _esp;
        private static float _proxima = -1f;

        // Cada 3 segundos basta para seguir un cambio de idioma.
        public static bool Espanol {
            get {
                float t = Time.realtimeSinceStartup;
                if (t < _proxima) return _esp;
                _proxima = t + 3;
                try {
                    string l = Localization.instance?.GetSelectedLanguage();
                    _esp = l != null && l.Equals("Spanish", System.StringComparison.OrdinalIgnoreCase);
                } catch { _esp = false; }
                return _esp;
            }
        }

        public static string T(string es, string en) => Espanol ? es : en;
    }
}
