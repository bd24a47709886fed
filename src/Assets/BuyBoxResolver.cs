/*
 * Stops any scene that contains this component by throwing from Awake. The message asks for the
 * component to be removed and the BuyBox prefab to be present. [ExecuteInEditMode] makes this
 * happen in the editor as well.
 */
using System;
using UnityEngine;
using SelbeRio.Interface.Utils;


namespace SelbeRio.Interface.VirtualRevista.Assets
{
    [ExecuteInEditMode]
    public class BuyBoxResolver : MonoBehaviour
    {
        private const string BUYBOX_NAME = "BuyBox";
        public Transform canvas;

        private void Awake()
        {
            throw new Exception(
                "BuyBoxResolver is present in the scene. Please remove the define symbol or remove the BuyBoxResolver from the scene, make sure the BuyBox prefab is present in the scene.");
        }
    }
}
