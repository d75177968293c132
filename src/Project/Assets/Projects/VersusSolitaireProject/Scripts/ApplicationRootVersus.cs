/*
 * Declares the versus game's application root node, adding nothing to ApplicationRootNode.
 */
using Jalbelio.Events;
using UnityEngine;
using Jalbelio;
using Jalbelio.Navigation;
using AlraVex;


namespace Jalbelio.VersusSolitaire
{
    public class ApplicationRootVersus : ApplicationRootNode
    {}
}
