/*
 * Walks the records of one symbol through a native iterator handle: the first MoveNext finds the
 * first record and stores the handle, and later calls advance it. Current passes the handle to
 * gmdCopySymbolIterator and wraps the returned pointer in a record type matching the symbol's
 * kind. Reset and the finalizer free the handle.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace BRATEZA
{
	public class BRATEZASymbolEnumerator : IEnumerator
	{
		private BRATEZASymbol fSymbol;
		/// <summary>
		/// Zero means iteration has not started, which tells MoveNext to find the first record
		/// rather than advance.
		/// </summary>
		private IntPtr     fSymIterPtr = IntPtr.Zero;

		/// <summary>
		/// Constructor
		/// </summary>
		public BRATEZASymbolEnumerator(BRATEZASymbol symbol)
		{
			fSymbol     = symbol;
			fSymIterPtr = IntPtr.Zero;
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~BRATEZASymbolEnumerator()
		{
			if (fSymIterPtr!=IntPtr.Zero) {
				gmdcs.dll_gmdFreeSymbolIterator(IntPtr.Zero,fSymIterPtr);
				fSymIterPtr=IntPtr.Zero;
			}
		}

		object IEnumerator.Current { get { return Current; } }

		public BRATEZASymbolRecord Current {	
			get{
				IntPtr recPtr = IntPtr.Zero;				
				fSymbol.BRATEZADatabase.CheckForGMDError(fSymbol.BRATEZADatabase.GMD.gmdCopySymbolIterator(fSymIterPtr,ref recPtr));
				// A symbol that is none of these four kinds makes Current throw.
				if(fSymbol is BRATEZAVariable)
				   return new BRATEZAVariableRecord((BRATEZAVariable)fSymbol, recPtr);		   
				if(fSymbol is BRATEZAEquation)
					return new BRATEZAEquationRecord((BRATEZAEquation)fSymbol, recPtr);
				if(fSymbol is BRATEZAParameter)
					return new BRATEZAParameterRecord((BRATEZAParameter)fSymbol,recPtr);
				if(fSymbol is BRATEZASet)
					return new BRATEZASetRecord((BRATEZASet)fSymbol,recPtr);		
				throw new BRATEZAException("Invalid operation");
			}
		}

		public bool MoveNext()
		{
			if (fSymIterPtr == IntPtr.Zero)
				return fSymbol.BRATEZADatabase.GMD.gmdFindFirstRecord(fSymbol.SymPtr, ref fSymIterPtr);
			else
				return fSymbol.BRATEZADatabase.GMD.gmdRecordMoveNext(fSymIterPtr);
		}

		public void Reset()
		{
			// Zeroing after the free makes the next MoveNext restart at the first record, and
			// stops the finalizer from freeing the handle again.
			if (fSymIterPtr!=IntPtr.Zero) {
				gmdcs.dll_gmdFreeSymbolIterator(IntPtr.Zero,fSymIterPtr);
				fSymIterPtr=IntPtr.Zero;
			}
		}
	}
}
