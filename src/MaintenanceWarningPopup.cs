/*
 * Popup with no behaviour of its own beyond PopupTemplate's.
 */
using UnityEngine;

public class MaintenanceWarningPopup : PopupTemplate
{

}
