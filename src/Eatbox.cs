/*
 * Lets the bat eat what enters this trigger: a collider with a Prey whose Eat() returns true plays
 * the catch animation and reports the prey type to GameManager by tag.
 */
using UnityEngine;

public class Eatbox : MonoBehaviour
{
    [SerializeField] BatBehaviour bb;
    void OnTriggerEnter(Collider other)
    {
        Prey prey = other.gameObject.GetComponent<Prey>();
        // Eat() returning false, for example for prey already taken, stops the catch effect and
        // the report.
        if(prey == null || !prey.Eat())
            return;
        
        bb.PlayCatchEffect();

        // Any other tag still plays the catch animation but reports nothing.
        switch(other.tag)
        {
            case "fly":
                GameManager.Instance.Ate(PreyType.Fly);
                break;
            case "bug":
                GameManager.Instance.Ate(PreyType.Bug);
                break;
            case "moth":
                GameManager.Instance.Ate(PreyType.Moth);
                break;
        }
    }
}
