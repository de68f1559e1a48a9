/*
 * Computes Reed-Solomon error-correction bytes over GF(2^8) reduced by 0x11D. The constructor
 * builds the generator polynomial once, and GetRemainder divides message bytes by it using the
 * shared Multiply helper.
 */
using System;

namespace Net.Codecrete.QrCodeGenerator {
	internal class ReedSolomonGenerator {

		private readonly byte[] _coefficients;

		/// <summary>
		/// Builds the product of (x - 2^i) for i from 0 to degree-1. Coefficients are stored
		/// highest power first, with the leading 1 left out, so degree 2 gives two bytes.
		/// </summary>
		internal ReedSolomonGenerator(int degree) {
			if (degree < 1 || degree > 255) {
				throw new ArgumentOutOfRangeException("degree", "Degree out of range");
			}
			_coefficients = new byte[degree];
			// Starts from the constant polynomial 1, held in the last slot.
			_coefficients[degree - 1] = 1;

			uint root = 1;
			for (int i = 0; i < degree; i++) {
				for (int j = 0; j < _coefficients.Length; j++) {
					_coefficients[j] = Multiply(_coefficients[j], root);
					if (j + 1 < _coefficients.Length)
						_coefficients[j] ^= _coefficients[j + 1];
				}
				root = Multiply(root, 0x02);
			}
		}

		/// <summary>
		/// Shifts each data byte through a register one byte per step, as in polynomial long
		/// division. The result is always degree bytes long, and all zero for empty data.
		/// </summary>
		internal byte[] GetRemainder(byte[] data) {
			Objects.RequireNonNull(data);
			byte[] result = new byte[_coefficients.Length];
			foreach (byte b in data) {
				uint factor = (uint)b ^ result[0];

				Array.Copy(result, 1, result, 0, result.Length - 1);
				result[result.Length - 1] = 0;
				for (int i = 0; i < result.Length; i++) {
					result[i] ^= Multiply(_coefficients[i], factor);
				}
			}
			return result;
		}

		/// <summary>
		/// Multiplies two field elements bit by bit from the top bit of y, reducing by 0x11D after
		/// each shift; both inputs must be below 256.
		/// </summary>
		private static byte Multiply(uint x, uint y) {
			uint z = 0;
			for (int i = 7; i >= 0; i--) {
				z = (z << 1) ^ ((z >> 7) * 0x11D);
				z ^= ((y >> i) & 1) * x;
			}
			return (byte)z;
		}
	}

}
