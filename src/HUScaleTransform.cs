/*
 * Maps values linearly between a [minimum, maximum] range and [0, 1], and back again. The integer
 * overloads cast to float, so no integer division occurs. If minimum equals maximum, the division
 * by zero yields infinity or NaN instead of throwing.
 */
using UnityEngine;

public static class HUScaleTransform
{
	public static float NormalizedValue(float value_to_normalize, float minimum, float maximum)
	{
		return (value_to_normalize - minimum) / ((maximum) - minimum);
	}

	public static float NormalizedValue(int value_to_normalize, int minimum, int maximum)
	{
		return (float)(value_to_normalize - minimum) / ((float)maximum - (float)minimum);
	}

	public static float NormalizedValue(float value_to_normalize, int minimum, int maximum)
	{
		return (value_to_normalize - minimum) / ((float)maximum - (float)minimum);
	}

	/// <summary>
	/// Reverses the mapping: 0.25 with -1024 and 3071 gives 0.25 * 4095 - 1024, about -0.25.
	/// </summary>
	public static float ReverseNormalization(float value_to_denormalize, float minimum, float maximum)
	{
		return (value_to_denormalize * (maximum - minimum)) + minimum;
	}
}
