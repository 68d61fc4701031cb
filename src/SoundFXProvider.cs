/*
 * Declares a Unity component class with no members of its own.
 */
using UnityEngine;

public class SoundFXProvider : MonoBehaviour
{
}
