/*
 * Computes a 32-byte digest of a byte array. hash cuts the input into zero-padded 32-byte blocks,
 * passes each through the compression step f together with the running state, and also keeps a
 * 256-bit sum of the blocks; it then compresses the bit length and that sum. f derives four keys
 * from state and block with A and P, encrypts each 8-byte quarter of the state with the Feistel
 * routine E, and mixes the result with the shift register psi.
 */
using System;

namespace LanvoNo.Procurement.Util
{
	public static class GostHash
	{
		static byte[][] S =
			new byte [][]{
					new byte[]{10,4,5,6,8,1,3,7,13,12,14,0,9,2,11,15},
					new byte[]{5,15,4,0,2,13,11,9,1,7,6,3,12,14,10,8},
					new byte[]{7,15,12,14,9,4,1,0,3,11,5,2,6,10,8,13},
					new byte[]{4,10,7,12,0,15,2,8,14,1,6,5,13,11,9,3},
					new byte[]{7,6,4,11,9,12,2,10,1,8,0,14,15,13,3,5},
					new byte[]{7,6,2,4,13,9,15,0,10,1,5,11,8,14,12,3},
					new byte[]{13,14,4,1,7,0,5,10,3,12,8,15,6,2,9,11},
					new byte[]{1,3,10,9,5,11,4,15,8,6,7,14,13,0,2,12}
				};

		public static byte[] GetHash(byte[] src)
		{
			byte[] res = new byte[32];

			hash(src,ref res);

			return res;
		}

		/// <summary>
		/// Adds the 4-byte half and subkey as little-endian 32-bit numbers, dropping the final
		/// carry, then replaces each of the 8 nibbles, low nibble of byte 0 first, through its own
		/// row of S; the byte move and the 3-bit shift below together rotate the word left by 11
		/// bits.
		/// </summary>
		private static void E_f(byte[] A, byte[] K, ref byte[] R)
		{
			int g = 0;
			int i;
			for( i = 0; i < 4; i++ )
			{
				g += A[i] + K[i];
				R[i] = (byte)(g & 0xFF);
				g >>= 8;
			}

			for( i = 0; i < 8; i++ )
			{
				int s;

				s = R[i>>1] & ((i&1) != 0 ? 0xF0 : 0x0F);
				R[i>>1] ^= (byte)s;
				s >>= (i&1) != 0 ? 4 : 0;

				s = S[i][s];

				R[i>>1] |= (byte)(s << ((i&1) != 0 ? 4 : 0));
			}

			byte t = R[3];
			R[3] = R[2];
			R[2] = R[1];
			R[1] = R[0];
			R[0] = t;

			t = (byte)(R[0] >> 5);
			for( i = 1; i < 4; i++ )
			{
				int t2 = R[i] >> 5;
				R[i] = (byte)((R[i] << 3) | t);
				t = (byte)t2;
			}
			R[0] = (byte)((R[0] << 3) | t);
		}

		private static void E(byte[] D, byte[] K, ref byte[] R)
		{
			byte[] A = new byte[4];
			byte[] B = new byte[4];
			int i,j;

			for( i = 0; i < 4; i++ )
				A[i] = D[i];

			for( i = 0; i < 4; i++ )
				B[i] = D[i + 4];


			// Three forward passes over the eight 4-byte subkeys plus the reversed pass below make
			// 32 rounds; each round sets B to the old A and A to E_f(A) xor old B.
			for( j = 0; j < 3; j++ )
			{
				for( i = 0; i < 32; i+=4 )
				{
					byte[] tmp, tk;
					tmp = new byte[4];
					tk = new byte[4];
					for(int x = 0; x < 4; x++)
						tk[x] = K[i+x];

					E_f(A, tk, ref tmp);

					for( int l = 0; l < 4; l++ )
						tmp[l] ^= B[l];

					A.CopyTo(B, 0);
					tmp.CopyTo(A, 0);
				}
			}

			for( i = 28; i >= 0; i-=4 )
			{
				byte[] tmp,tk;
				tmp = new byte[4];
				tk = new byte[4];
				for(int x = 0; x < 4; x++)
					tk[x] = K[i+x];

				E_f(A, tk, ref tmp);

				for( int l = 0; l < 4; l++ )
					tmp[l] ^= B[l];

				A.CopyTo(B, 0);
				tmp.CopyTo(A, 0);
			}

			for( i = 0; i < 4; i++ )
				R[i] = B[i];

			for( i = 0; i < 4; i++ )
				R[i + 4] = A[i];
		}

		/// <summary>
		/// R becomes Y moved down by 8 bytes, with its last 8 bytes set to the xor of Y's first two
		/// 8-byte words.
		/// </summary>
		private static void A(byte[] Y, ref byte[] R)
		{
			for( int i = 0; i < 24; i++ )
				R[i] = Y[i + 8];

			for( int i = 0; i < 8; i++ )
				R[i + 24] = (byte)(Y[i] ^ Y[i + 8]);
		}

		/// <summary>
		/// Maps an output index to an input index as 8*(arg%4) + arg/4; for example 5 gives 9 and
		/// 31 gives 31, so P transposes the 32 bytes.
		/// </summary>
		private static int fi(int arg)
		{
			int i = ( arg % 4 );
			int i1 = ( arg / 4) + 1;

			return i * 8 + i1 - 1;
		}

		private static void P(byte[] Y, ref byte[] R)
		{
			for( int k = 0; k < 32; k += 1 )
			{
				R[k] = Y[fi(k)];
			}
		}

		/// <summary>
		/// Xors the 16-bit words at byte offsets 0, 2, 4, 6, 24 and 30, moves the array down two
		/// bytes and stores the xor in the last two.
		/// </summary>
		private static void psi(ref byte[] arr)
		{
			byte[] a = new byte[2];
			a[0] ^= arr[0];
			a[1] ^= arr[1];
			a[0] ^= arr[2];
			a[1] ^= arr[3];
			a[0] ^= arr[4];
			a[1] ^= arr[5];
			a[0] ^= arr[6];
			a[1] ^= arr[7];

			a[0] ^= arr[24];
			a[1] ^= arr[25];

			a[0] ^= arr[30];
			a[1] ^= arr[31];

			for( int i = 0; i < 30; i++ )
			{
				arr[i] = arr[i + 2];
			}

			arr[30] = a[0];
			arr[31] = a[1];
		}

		private static void psi(ref byte[] arr, int p)
		{
			while( 0 < p-- )
			{
				psi(ref arr);
			}
		}

		private static void f(byte [] H, byte [] M, ref byte[] newH)
		{
			byte[][] C = new byte[][]
					{
						new byte[32],
						new byte[32],
						new byte[32],
						new byte[32]
					};

			// Only C[2] gets nonzero bytes; C[1] and C[3] stay all zero, and C[0] is never read
			// because the key loop starts at 1.
			C[2][0]=0;  C[2][1]=0xFF;C[2][2]=0;  C[2][3]=0xFF;
			C[2][4]=0;  C[2][5]=0xFF;C[2][6]=0;  C[2][7]=0xFF;
			C[2][8]=0xFF;C[2][9]=0;  C[2][10]=0xFF;C[2][11]=0;
			C[2][12]=0xFF;C[2][13]=0;C[2][14]=0xFF;C[2][15]=0;
			C[2][16]=0; C[2][17]=0xFF;C[2][18]=0xFF;C[2][19]=0;
			C[2][20]=0xFF;C[2][21]=0;C[2][22]=0;    C[2][23]=0xFF;
			C[2][24]=0xFF;C[2][25]=0;C[2][26]=0;    C[2][27]=0;
			C[2][28]=0xFF;C[2][29]=0xFF;C[2][30]=0; C[2][31]=0xFF;

			byte[] Mm = new byte[32];
			byte[] Hh = new byte[32];

			H.CopyTo(Hh, 0);
			M.CopyTo(Mm, 0);

			byte[] U = new byte[32], V = new byte[32], Wp = new byte[32];
			byte[][] K = new byte[][]
				{
					new byte[32], new byte[32], new byte[32], new byte[32]
				};
			byte[] S = new byte[32];

			for( int i = 0; i < 32; i++ )
				U[i] = (byte)(Hh[i] ^ Mm[i]);

			P(U, ref K[0]);

			// Each further key steps the H copy once through A and xors the constant, steps the M
			// copy twice through A, and transposes their xor.
			for( int i = 1 ; i < 4; i ++ )
			{
				A(Hh, ref S);
				for( int j = 0; j < 32; j++ )
				{
					Hh[j] = (byte)(S[j] ^ C[i][j]);
				}
				A(Mm, ref S);
				A(S, ref Mm);

				for( int j = 0; j < 32; j++ )
					U[j] = (byte)(Hh[j] ^ Mm[j]);

				P(U, ref K[i]);
			}

			byte[] res = new byte[32];
			for( int j = 0; j < 32; j+=8 )
			{
				byte[] tmp = new byte[8];
				byte[] tH = new byte[8];
				for(int l = 0; l < 8; l++)
				{
					tmp[l] = res[j+l];
					tH[l] = H[j+l];
				}

				E(tH, K[j/8], ref tmp);

				for( int l = 0; l < 8; l++ )
				{
					res[j + l] = tmp[l];
				}
			}

			psi(ref res, 12);

			for( int j = 0; j < 32; j++ )
			{
				res[j] ^= M[j];
			}

			psi(ref res, 1);

			for( int j = 0; j < 32; j++ )
			{
				res[j] ^= H[j];
			}

			psi(ref res, 61);

			res.CopyTo(newH, 0);
		}

		private static void hash(byte[] buf, ref byte[] result)
		{
			int m = buf.Length;
			byte[] portion = new byte[32];
			byte[] chk = new byte[32];
			byte[] hash = new byte[32];
			byte[] lensum = new byte[32];
			byte[] newHash = new byte[32];

			int i = 0, count = 0, j;

			// Runs until the input is used up and the last block is full; a 40-byte input makes
			// two blocks, the second holding 8 data bytes and 24 zeros, while empty input makes
			// none.
			while( (count < m) || (i != 0) )
			{
				if( count < m )
				{
					portion[i++] = buf[count++];
				}
				else
				{
					portion[i++] = 0;
				}
				if( i == 32 )
				{
					i = 0;
					int g = 0;
					// Keeps chk as a little-endian 256-bit sum of all blocks, dropping the carry
					// out of the top byte.
					for( j = 0; j < 32; j++ )
					{
						g += portion[j] + chk[j];
						chk[j] = (byte)(g & 0xFF);
						g >>= 8;
					}

					f(hash, portion, ref newHash);

					newHash.CopyTo(hash, 0);
				}
			}

			// Writes the length in bits little-endian; 40 bytes gives 320, so lensum[0] is 0x40
			// and lensum[1] is 0x01.
			int lenw = m * 8;
			for( int k = 0; k < 32; k++ ){
				lensum[k] = (byte)(lenw & 0xFF);
				lenw >>= 8;
			}

			f(hash, lensum, ref newHash);

			newHash.CopyTo(hash,0);

			f(hash, chk, ref newHash);

			newHash.CopyTo(result, 0);
		}

	}
}
