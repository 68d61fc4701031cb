/*
 * Test scene that drives a SelectionControl with numbered sphere primitives. It sets up the
 * content delegates, logs each selection change and plays a sound for it, and logs vertical open
 * and close events. D-pad presses are forwarded to the control. Each frame it updates the mouse
 * and hardware input managers, keeps the camera at pixel scale, lays itself out, and opens or
 * closes the vertical list with the O and C keys.
 */
using Evrerel.Interface;
using UnityEngine;

public class TestInterface : Control
{
    public Camera interfaceCamera;
    public SelectionControl selectionPanel;
    public Material testMaterial;
    public AudioClip audioClip;
    public AudioSource audioSource;
    public int sectionCount = 10;

	void Start()
    {
        // Every delegate is assigned before Init, which builds the content from them.
        selectionPanel.SectionCount = () => sectionCount;
        selectionPanel.CreateSection = (index) => PrimitiveItem.CreateSphere(index.ToString(), testMaterial);
        selectionPanel.CreateItem = (section, index) => PrimitiveItem.CreateSphere(section + "/" + index, testMaterial);
        // Item counts vary from 20 to 24. For example, section 7 gets 20 + 7 % 5 = 22 items.
        selectionPanel.ItemCount = (section) => 20 + section % 5;
        selectionPanel.SelectionWillChange = (section, index) =>
        {
            audioSource.PlayOneShot(audioClip, 0.5f);
            Debug.Log("SelectionWillChange " + section + "/" + index);
        };
        selectionPanel.VerticalWillOpen = (section) =>
        {
            Debug.Log("Vertical open " + section);
        };
        selectionPanel.VerticalDidClose = (section) =>
        {
            Debug.Log("Vertical closed " + section);
        };

        selectionPanel.Init();

        HardwareInputManager.DPadPressed += DPadPressed;
    }

    void DPadPressed(HardwareInputManager.DPad direction)
    {
        selectionPanel.OnDPadPressed(direction);
    }

    void Update ()
    {
        // The input managers are updated here every frame, before layout runs.
        MouseManager.Update();
        HardwareInputManager.Update();

        if (interfaceCamera != null)
        {
            interfaceCamera.orthographicSize = Screen.height / 2f;
        }
        
        Layout(null);

        // If both keys are released in the same frame, C wins and the list only closes.
        if (Input.GetKeyUp(KeyCode.C))
        {
            selectionPanel.CloseVertical(null);
        }
        else if (Input.GetKeyUp(KeyCode.O))
        {
            selectionPanel.OpenVertical();
        }
	}
}
