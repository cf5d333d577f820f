/*
 * Tracks whether the application is quitting. The quitting handler is subscribed once at subsystem
 * registration, and the flag is reset on every load; on quit, crash report exception capture is
 * turned off and the flag is set.
 */
using UnityEngine;
using UnityEngine.CrashReportHandler;

namespace Assets.Code.Utils {
    public static class ApplicationUtils {
        static bool m_IsInitialized = false;

        public static bool IsApplicationQuitting {
            get;
            private set;
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void Load() {
            IsApplicationQuitting = false;

            if(m_IsInitialized) {
                return;
            }
            m_IsInitialized = true;

            Application.quitting += Application_quitting;
        }

        static void Application_quitting() {
            CrashReportHandler.enableCaptureExceptions = false;
            IsApplicationQuitting = true;
        }
    }
}
