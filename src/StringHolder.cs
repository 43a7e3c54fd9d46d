/*
 * Class holding one string in a property that can be read and set.
 */
using UnityEngine;

public class StringHolder {
	public string Value { get; set; }
}
