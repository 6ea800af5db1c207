/*
 * Concrete machine-learning component whose behaviour comes entirely from BaseMachineLearning.
 */
using UnityEngine;
using System.Xml.Serialization;
using MELDENEX;

public class MachineLearning : BaseMachineLearning
{
	
}
