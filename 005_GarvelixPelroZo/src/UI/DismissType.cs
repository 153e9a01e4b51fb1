/*
 * Ways a screen can be dismissed, including None for not at all.
 */
namespace Garvelix.PelroZo.UI;

public enum DismissType
    {
        Modal,
        PopFromStack,
        DismissPopovers,
        None
    }
