/*
 * Extension that scans Animator.parameters in order. It returns true only if a parameter matches
 * both the name and the type.
 */
using UnityEngine;

public static class AnimatorExtensions
{

    public static bool HasParameterOfType(this Animator self, string name, AnimatorControllerParameterType type)
    {
        var parameters = self.parameters;
        foreach (var currParam in parameters)
        {
            if (currParam.type == type && currParam.name == name)
            {
                return true;
            }
        }
        return false;
    }
}
