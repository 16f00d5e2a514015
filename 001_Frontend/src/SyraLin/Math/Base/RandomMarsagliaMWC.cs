/*
 * Declares a class whose sole member is an empty parameterless constructor.
 */
using System;
using SyraLin.Base;

namespace SyraLin.Math.Base
{
	public class RandomMarsagliaMWC 
    {
        public RandomMarsagliaMWC()
        {
        }



    }
}
