/*
 * Menu type with no behaviour of its own beyond what SimpleMenu provides.
 */
using UnityEngine;
using UnityEngine.UI;

public class GenericFoundMenu : SimpleMenu<GenericFoundMenu>
{

}
