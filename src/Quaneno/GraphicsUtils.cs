/*
 * Reports whether the graphics device version string contains "OpenGL 2" or "OpenGL ES 2".
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
    public static class GraphicsUtils
    {
        public static bool IsOpenGL2
        {
            get
            {
                return SystemInfo.graphicsDeviceVersion.Contains("OpenGL 2") ||
                        SystemInfo.graphicsDeviceVersion.Contains("OpenGL ES 2");
            }
        }
    }
}
