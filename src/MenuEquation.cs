using UnityEngine;
using UnityEngine.UI;

// Parental gate: the popup only calls back once an adult has solved its equation.
public class MenuEquation : MonoBehaviour
{
	public delegate void StatusUpdateSuccess();

	public Text equationText;
	public Text answerText;

	private const int MAX_DIGITS = 3;

	private StatusUpdateSuccess successCallback;
	private int expectedAnswer;
	private string typedAnswer = "";

	public void Show(StatusUpdateSuccess callback)
	{
		successCallback = callback;
		NewEquation();
		gameObject.SetActive(true);
	}

	public void KeyPressed(int digit)
	{
		if (typedAnswer.Length < MAX_DIGITS)
		{
			typedAnswer += digit.ToString();
			answerText.text = typedAnswer;
		}
	}

	public void Confirm()
	{
		int answer;
		if (int.TryParse(typedAnswer, out answer) && answer == expectedAnswer)
		{
			StatusUpdateSuccess callback = successCallback;
			Close();
			if (callback != null)
			{
				callback();
			}
		}
		else
		{
			NewEquation();
		}
	}

	public void Close()
	{
		successCallback = null;
		gameObject.SetActive(false);
	}

	// Two-digit operands, so a young child can neither guess the sum nor work it out.
	private void NewEquation()
	{
		int a = Random.Range(12, 50);
		int b = Random.Range(12, 50);
		expectedAnswer = a + b;
		equationText.text = a + " + " + b + " = ?";
		typedAnswer = "";
		answerText.text = "";
	}
}
