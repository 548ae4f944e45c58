/*
 * Stand-in for the API of the other mod that Cofres reflects on (not that mod): its workbench
 * network is taken to reach every container standing within 30 m of the point asked about.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CofresComoMaterialesMod
{
    public static class RedMesasApi
    {
        public const float Alcance = 30f;

        public static List<Container> CofresDeRed(Vector3 punto) =>
            Object.FindObjectsOfType<Container>().Where(c => Vector3.Distance(c.transform.position, punto) <= Alcance).ToList();
    }
}
