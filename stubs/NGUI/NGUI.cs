// Stand-in for the NGUI user interface kit: buttons, labels, panels and an input field, kept as data.
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
	public enum State
	{
		Normal,
		Pressed
	}

	public State state;

	public void SetState(State state, bool immediate)
	{
		this.state = state;
	}
}

public class UIButton : UIButtonColor
{
}

public class UILabel : MonoBehaviour
{
	public string text = string.Empty;
}

public class UIPanel : MonoBehaviour
{
	public float alpha = 1f;
}

/// <summary>
/// A text field: Submit sends OnSubmit with the typed line to the scripts of its event receiver,
/// or of its own object when it has none
/// </summary>
public class UIInput : MonoBehaviour
{
	public string value = string.Empty;
	public bool isSelected;
	public GameObject eventReceiver;

	public void Submit(string line)
	{
		value = line;
		(eventReceiver != null ? eventReceiver : gameObject).SendMessage("OnSubmit", line);
	}
}
