/*
 * Names the two kinds of pointer input, mouse and touch, as fixed integers.
 */
using UnityEngine;

namespace Rewired.Integration.UnityUI {
    public enum PointerEventType {
        Mouse = 0,
        Touch = 1
    }
}
