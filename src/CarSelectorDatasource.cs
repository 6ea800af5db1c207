/*
 * Declares an empty MonoBehaviour component with no fields or behaviour.
 */
namespace MELDENEX {
    using UnityEngine;
    
    public class CarSelectorDatasource: MonoBehaviour {
    }
}
