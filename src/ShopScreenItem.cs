/*
 * Fills one shop entry's labels and sale visuals. SetValue shows a credit amount and how it
 * compares with an older amount. SetPrice shows a store price and, for a discount between 1 and 99
 * percent, the sale price plus a struck-through pre-discount price. That price is worked out from
 * the numeric price value or, when that fails, parsed from the formatted price text.
 */
using System;
using System.Text;
using UnityEngine;
using SelroVan.GameData;

public class ShopScreenItem : MonoBehaviour
{
	public UILabel priceLabel;
	public UILabel salePriceLabel;
	public UILabel nameLabel;

	public UILabel saleCreditsValue;
	public GameObject saleCreditsImage;
	public UILabel discountCreditsLabel;

	public GameObject saleImage;
	public UILabel discountLabel;
	public GameObject saleGlowEffect;

	public GameObject salePriceStrikeThrough;

	public InappData.Product product;

	public void HideDiscountEffects()
	{
		UIUtils.SetActive(saleCreditsImage, false);
		if (saleCreditsValue != null)
		{
			UIUtils.SetActive(saleCreditsValue.gameObject, false);
		}
		UIUtils.SetActive(saleGlowEffect, false);
	}

    public void SetValue(int credits, int oldCredits)
    {
		nameLabel.text = credits.ToString();

		// Below 100 old credits no comparison is shown.
		if ( oldCredits < 100 ) {
			return;
		}

        // Truncated percentage change: 150 against 100 gives 50, shown as "+50%"; 90 against 100
        // gives "-10%" from the number's own sign.
        int percentage = (int)(((float)credits / (float)oldCredits - 1) * 100);

        UIUtils.SetActive( saleCreditsValue.gameObject, true );
        saleCreditsValue.text = "[s] " + oldCredits.ToString() + " [/s]";
        UIUtils.SetActive( saleCreditsImage, true );
        discountCreditsLabel.text = ( percentage > 0 ? "+" : string.Empty ) + percentage + "%";
        UIUtils.SetActive( saleGlowEffect, true );
    }

	public void SetValueWithCreditsSymbol( int credits )
	{
		nameLabel.text = "¾" + credits.ToString();
	}

	public void SetPrice( string price, string priceValue, string currencyCode, int discount)
	{
		price = price.Replace( "₽", currencyCode );

		// A discount outside 1 to 99 shows only the plain price and keeps the original-price
		// division by 100 - discount away from zero.
		if ( discount > 0 && discount < 100 )
		{
			discountLabel.text = "-" + discount + "%";
			UIUtils.SetActive( saleImage, true );
			UIUtils.SetActive( saleGlowEffect, true );
			salePriceLabel.text = price;
			UIUtils.SetActive( salePriceLabel.gameObject, true );
			
			string originalPrice = GetOriginalPriceFromPriceValue( priceValue, discount );
			
			// An empty result means the numeric value failed to parse, so the formatted price text
			// is parsed instead.
			if ( originalPrice.Length == 0 )
			{
				originalPrice = GetOriginalPrice( price, discount );
			}
			else
			{
				originalPrice += " " + currencyCode;
			}

			priceLabel.text = "[s]" + originalPrice + "[/s]";
		}
		else
		{
			UIUtils.SetActive( saleImage, false );
			priceLabel.text = price;
		}
	}

	public static string GetOriginalPriceFromPriceValue( string priceValue, int discount )
	{
		string result = string.Empty;
		float cashMoney = 0;
		
		if ( float.TryParse( priceValue, out cashMoney ) )
		{
			// Reverses the discount: 4.99 at 50 percent gives 9.98, formatted with two decimals.
			cashMoney = cashMoney * 100.0f / ( 100 - discount );
			result = cashMoney.ToString( "F" );
		}

		return result;
	}

	public static string GetOriginalPrice( string price, int discount )
	{
		int numberStart = -1, numberEnd = -1;
		for ( int i = 0; i < price.Length; i++ )
		{
			if ( Char.IsDigit( price[i] ) )
			{
				if ( numberStart == -1 )
				{
					numberStart = i;
				}
				numberEnd = i;
			}
		}
		if ( numberStart == -1 )
		{
			Debug.LogError( "Price " + price + " don't contain digits" );
			return string.Empty;
		}
		var numberStr = price.Substring( numberStart, numberEnd - numberStart + 1 );

		// The separator is the last character in the digit span that is neither digit nor
		// whitespace; without one the price is rejected.
		char delimiter = ' ';
		bool hasWhiteSpaces = false;
		foreach ( char c in numberStr )
		{
			if ( !Char.IsDigit( c ) && !Char.IsWhiteSpace( c ) ) 
			{
				delimiter = c;
			}

			hasWhiteSpaces |= Char.IsWhiteSpace( c );
		}
		if ( delimiter == ' ' )
		{
			Debug.LogError( "Price " + price + " don't contain separator" );
			return string.Empty;
		}

		// Splits at the first occurrence of the separator and strips whitespace from both parts.
		var number = numberStr.Substring( 0, numberStr.IndexOf( delimiter ) );
		number = _removeWhiteSpaces( number );
		var fraction = numberStr.Substring( numberStr.IndexOf( delimiter ) + 1 );
		fraction = _removeWhiteSpaces( fraction );
		if ( number.Length == 0 || fraction.Length == 0 )
		{
			Debug.LogError( "Price " + price + " has bad integer or fractional part" );
			return string.Empty;
		}

		int numberInt = 0;
		int fractionInt = 0;
		int.TryParse( number, out numberInt );
		int.TryParse( fraction, out fractionInt );
		var resultValue = (double)numberInt + (double)fractionInt / Math.Pow( 10.0, (double)fraction.Length );
		resultValue = resultValue * 100.0 / ( 100 - discount );

		// Regrouping: "$1 299,50" at 50 percent gives 2599.5, then "2599,00", and then "2 599,00"
		// because the source used spaces.
		string resultStr = String.Format( "{0:0.00}", resultValue ).Replace( '.', delimiter );
		
		if ( hasWhiteSpaces )
		{
			int i = resultStr.IndexOf( delimiter ) - 1;
			int counter = 0;
			while ( i >= 0 )
			{
				if ( counter > 0 && counter % 3 == 0 )
				{
					resultStr = resultStr.Insert( i + 1, " " );
				}
				i--;
				counter++;
			}
		}

		// Only the numeric span is swapped, so any currency text around it stays.
		return price.Replace( numberStr, resultStr );
	}

	private static string _removeWhiteSpaces( string s )
	{
		StringBuilder sb = new StringBuilder();
		for ( int i = 0; i < s.Length; i++ )
		{
			if ( !Char.IsWhiteSpace( s[i] ) )
			{
				sb.Append( s[i] );
			}
		}

		return sb.ToString();
	}
}
