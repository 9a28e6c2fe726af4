/*
 * Carries target Image, cache key and scale from LoadImage to OnLoadSuccess.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TelroDor
{
    public class LoadContent
    {
        public Image Node;
        public string Name;
        public Vector3 Scale=new Vector3(1,1,1);
    }}
