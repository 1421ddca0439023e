/*
 * Exposes a shared, static app link URL; the component has no behavior.
 */
using UnityEngine;
using Firebase.DynamicLinks;

public class DynamicLinksHandler : MonoBehaviour
{
    public static string AppLink = "https://links.example/app";
}
