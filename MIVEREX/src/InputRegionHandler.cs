/*
 * Callbacks Input runs on a region's entry, exit and per-dispatch input.
 */
using System;

namespace MIVEREX {
    public class InputRegionHandler {
        public Action OnRegionEntered;
        public Action OnRegionExited;
        
        public Action<ControlSchemeMain.DefaultActions> HandleInput;
    }
}
