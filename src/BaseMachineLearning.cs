using UnityEngine;

/// <summary>
/// Base of the machine learning behaviour.
/// </summary>
public class BaseMachineLearning : MonoBehaviour {
}
