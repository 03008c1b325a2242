/*
 * Holds one process-wide PseudoEnable switch; the private constructor and static field make
 * GetInstance return the same object on every call.
 */
using System.Windows;

namespace FenvoDex.USTools
{
    public class USFunctionsPreset
    {
        private static USFunctionsPreset Instance = new USFunctionsPreset();
        private USFunctionsPreset() { }
        public static USFunctionsPreset GetInstance()
        {
            return Instance;
        }
        /// <summary>
        /// Display real image and pseudo image 
        /// </summary>
        public bool PseudoEnable { get; set; }
    }
}
