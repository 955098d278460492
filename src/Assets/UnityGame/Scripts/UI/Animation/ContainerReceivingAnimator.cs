/*
 * Drives the UI sequence for opening a loot container. A closed container idles with a looping
 * shake, then bursts open, and each generated item is revealed on a card; when there are several
 * items, each card is flown into a grid of slots. Link puts the object in the waiting step, and
 * BeginOpen supplies the loot and starts the opening. SetStep is the one place that moves between
 * steps, and the completion of the opening tween chains into the receiving coroutine. Items
 * waiting to be shown sit in m_poolInventoryItems and are added to Inventory as they are revealed;
 * skipping, ForceShowAll or disabling the object grants whatever is left, so unrevealed items are
 * still received.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DB.Enums;
using DG.Tweening;
using Utils.Timers;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0649

	public class ContainerReceivingAnimator : MonoBehaviour
	{
		/// <summary>
		/// Steps only advance along None, Waiting, Opening, Opened, Receiving, and SetStep checks
		/// the previous step for every transition except Receiving.
		/// </summary>
		enum ContainerReceivingStep
		{
			None,
			Waiting,
			Opening,
			Opened,
			Receiving
		}

		public Action ContainerOpeningEvent;

		public Action ContainerOpenedEvent;

		[Header( "Opening" )]
		public float openingDuration = 1f;
		public Ease openingEase = Ease.InBounce;

		public float receiveToListDuration = 0.5f;

		[Header( "Waiting" )]
		public ContainerImage closedContainer;
		public AudioClip waitingAudioClip;
		public AudioClip waitingPunchPositionAudioClip;
		public AudioClip waitingPunchRotationAudioClip;
		public AudioClip waitingPunchZoomAudioClip;

		public AudioClip openingContainerAudioClip;

		[Header( "Opening Card" )]
		public InventoryItemCard itemCard;
		public AudioClip openingCardAudioClip;

		[Header( "Receive" )]
		public GameObject skipReceivingButton;
		public AudioClip receiveAudioClip;

		[Header( "Receiving List" )]
		public Transform receivedItemsContent;
		public ItemSlot slotTemplate;

		[Header( "Empty" )]
		public GameObject emptyBadge;

		private CanvasGroup m_receivedItemsCanvasGroup;

		private InventoryItem[] m_receivingItems;
		private List<ItemSlot> m_slots;
		/// <summary>
		/// One-based index of the next slot to fill, so slot i lives at m_slots[i - 1].
		/// </summary>
		private int m_currentSlot;
		private int m_maxSlots;
		
		private InventoryItemReceivingAnimator m_cardTemplateAnimator;
		private Coroutine m_receivingCoroutine;

		private AudioSource m_audioSource;
		private Sequence m_animationWaiting;
		private Sequence m_animationOpening;

		private ContainerReceivingStep m_step;

		private GeneratedLoot m_generatedLoot;
		private Image m_closedContainerImage;
		/// <summary>
		/// Items generated but not yet added to Inventory. ReceivingItems removes entries one by
		/// one, while Clear and CompleteReceiving flush the rest.
		/// </summary>
		private List<InventoryItem> m_poolInventoryItems;

		private void Awake()
		{
			// The list starts hidden through this group's alpha, which ResetAnimation sets to 0,
			// and fades in only when there is more than one item.
			m_receivedItemsCanvasGroup = receivedItemsContent.GetOrAddComponent<CanvasGroup>();
			slotTemplate.SetActive( false );
		}

		private void OnDisable()
		{
			// Disabling mid-sequence stops tweens and coroutines, then Clear grants any items not
			// yet received.
			ResetAnimation();

			StopAllCoroutines();
			Clear();
		}

		private void Clear()
		{
			if ( m_poolInventoryItems != null )
			{
				foreach ( InventoryItem item in m_poolInventoryItems )
				{
					// Pooled items are granted here, so calling Link or BeginOpen again, or
					// disabling the object, does not drop loot from an earlier unfinished opening.
					Inventory.instance.Add( item, instantly: true, fireAddedCallbacks: true );
				}

				m_poolInventoryItems.Clear();
			}

			// Destroys the slots and card copies from a previous run but keeps the inactive
			// template, which lives under the same parent.
			foreach ( Transform child in receivedItemsContent )
			{
				if ( child != null && child != slotTemplate.rectTransform )
				{
					Destroy( child.gameObject );
				}
			}

			if ( m_audioSource != null )
			{
				m_audioSource.Stop();
				m_audioSource = null;
			}
		}

		public void Link( ContainerType containerType )
		{
			Clear();

			m_cardTemplateAnimator = itemCard.GetComponent<InventoryItemReceivingAnimator>();
			m_closedContainerImage = closedContainer != null ? closedContainer.GetComponent<Image>() : null;
			// Forcing None makes the following SetStep take the None-to-Waiting branch even when
			// Link is called again from a later step.
			m_step = ContainerReceivingStep.None;

			closedContainer.Set( containerType );

			SetStep( ContainerReceivingStep.Waiting );
		}

		public void BeginOpen( GeneratedLoot generatedLoot )
		{
			Clear();

			m_generatedLoot = generatedLoot;
			m_poolInventoryItems = m_generatedLoot.GetItems();

			// If the animator is not waiting (Link was not called, or an opening is already
			// running), the loot is stored but no opening starts.
			if ( m_step == ContainerReceivingStep.Waiting )
			{
				SetStep( ContainerReceivingStep.Opening );
			}
		}

		private void SetStep( ContainerReceivingStep step )
		{
			// Requests for the current step are ignored, so a running waiting loop or coroutine is
			// not reset.
			if ( m_step == step )
			{
				return;
			}

			// Every real transition first kills running tweens and returns the container, list
			// alpha, badges and card to their hidden starting state.
			ResetAnimation();

			if ( step == ContainerReceivingStep.Waiting && m_step == ContainerReceivingStep.None )
			{
				closedContainer.gameObject.SetActive( true );
				CreateWaitingAnimation();
				PlaySound( waitingAudioClip, loop: true );
			}
			else if ( step == ContainerReceivingStep.Opening && m_step == ContainerReceivingStep.Waiting )
			{
				closedContainer.gameObject.SetActive( true );

				m_animationOpening = DOTween.Sequence();
				// The container grows to double size while its image fades out, both over
				// openingDuration. SetUpdate(true) makes the sequence ignore Time.timeScale, so it
				// keeps playing when the scale is 0.
				m_animationOpening.Append( closedContainer.transform.DOScale( new Vector3( 2f, 2f ), openingDuration ).SetEase( openingEase ) );
				if ( m_closedContainerImage != null )
				{
					m_animationOpening.Join( m_closedContainerImage.DOFade( 0f, openingDuration ).SetEase( openingEase ) );
				}
				m_animationOpening.SetUpdate( true );
				// Completing this tween is the only path from Opening to Opened.
				m_animationOpening.OnComplete( () => SetStep( ContainerReceivingStep.Opened ) );

				PlaySound( openingContainerAudioClip );

				ContainerOpeningEvent.Call();
			}
			else if ( step == ContainerReceivingStep.Opened && m_step == ContainerReceivingStep.Opening )
			{
				// Opened is passed through at once; its only effect is to chain into Receiving.
				SetStep( ContainerReceivingStep.Receiving );
			}
			else if ( step == ContainerReceivingStep.Receiving )
			{
				// Receiving is accepted from any other step, which ForceShowAll relies on.
				m_receivingCoroutine = TimeController.RunCoroutine( ReceivingItems() );
			}

			m_step = step;
		}

		/// <summary>
		/// Four punches of 3 s each give a 12 s idle cycle, and each punch plays its own sound as
		/// it starts. The sequence rebuilds itself on completion; ResetAnimation kills it without
		/// completing, so OnComplete does not fire and the cycle stops.
		/// </summary>
		private void CreateWaitingAnimation()
		{
			if ( m_animationWaiting != null )
			{
				m_animationWaiting.Kill();
			}

			m_animationWaiting = DOTween.Sequence();
			m_animationWaiting.Append( closedContainer.transform.DOPunchPosition( new Vector3( 0f, 5f, 0f ), 3f, 10, 1f, false )
				.OnStart( () => SoundFxManager.PlayUI( waitingPunchPositionAudioClip ) ) );
			m_animationWaiting.Append( closedContainer.transform.DOPunchRotation( new Vector3( 0f, 0f, 5f ), 3f )
				.OnStart( () => SoundFxManager.PlayUI( waitingPunchRotationAudioClip ) ) );
			m_animationWaiting.Append( closedContainer.transform.DOPunchScale( new Vector3( 0.02f, 0.02f ), 3f, 10, 1f )
				.OnStart( () => SoundFxManager.PlayUI( waitingPunchZoomAudioClip ) ) );
			m_animationWaiting.Append( closedContainer.transform.DOPunchRotation( new Vector3( 0f, 0f, -5f ), 3f )
				.OnStart( () => SoundFxManager.PlayUI( waitingPunchRotationAudioClip ) ) );
			m_animationWaiting.SetLoops( 1 );
			m_animationWaiting.SetUpdate( true );
			m_animationWaiting.OnComplete( CreateWaitingAnimation );
		}

		/// <summary>
		/// Reveals pooled items one at a time. With no items only the empty badge appears. With one
		/// item the card is animated and granted, but there is no list, no skip button and no
		/// ContainerOpenedEvent. With two or more items one slot per item is created, and Received
		/// runs at the end.
		/// </summary>
		private IEnumerator ReceivingItems()
		{
			SetTemplateCardActive( false );

			// The loop works on this snapshot because items are removed from the pool while it
			// runs.
			m_receivingItems = m_poolInventoryItems.ToArray();
			m_maxSlots = m_receivingItems.Length;
			// Null entries are skipped without advancing m_currentSlot, so for [A, null, B] three
			// slots exist: A lands in slot 1, B in slot 2, and slot 3 stays empty.
			m_currentSlot = 1;
			if ( m_receivingItems.Length == 0 )
			{
				UIUtils.SetActive( emptyBadge, true );
			}
			else
			{
				bool moveToList = m_maxSlots > 1;
				m_slots = new List<ItemSlot>();
				if ( moveToList )
				{
					m_slots = CreateSlots( m_maxSlots );
					// The list fades in over 0.3 s but stays non-interactable until Received,
					// while the skip button lets the player jump to CompleteReceiving.
					m_receivedItemsCanvasGroup.DOFade( 1f, 0.3f ).SetUpdate( true );
					m_receivedItemsCanvasGroup.interactable = false;

					UIUtils.SetActive( skipReceivingButton, true );
				}

				foreach ( InventoryItem item in m_receivingItems )
				{
					if ( item != null )
					{
						SetTemplateCardActive( true );
						itemCard.Set( item );

						PlaySound( openingCardAudioClip );

						// Waits for the card's scale-and-fade intro before moving or granting the
						// item.
						yield return StartCoroutine( m_cardTemplateAnimator.AnimateCoroutine( item.count ) );

						if ( moveToList )
						{
							ItemSlot slot = m_slots[ m_currentSlot - 1 ];
							yield return StartCoroutine( MoveItemToReceivedList( itemCard, slot ) );
						}

						m_currentSlot++;

						// The item is granted and removed from the pool only after its animation,
						// so an item interrupted mid-animation is still pooled for
						// CompleteReceiving or Clear.
						Inventory.instance.Add( item, instantly: true, fireAddedCallbacks: true );
						m_poolInventoryItems.Remove( item );
					}
				}

				if ( moveToList )
				{
					Received();
				}
			}
		}

		private void Received()
		{
			SetTemplateCardActive( false );

			UIUtils.SetActive( skipReceivingButton, false );

			PlaySound( receiveAudioClip );
			m_receivedItemsCanvasGroup.interactable = true;

			ContainerOpenedEvent.Call();
		}

		private List<ItemSlot> CreateSlots( int max )
		{
			var slots = new List<ItemSlot>();

			for ( int i = 0; i < max; i++ )
			{
				// Each slot is a copy of the hidden template, parented under receivedItemsContent
				// with the template's size.
				var slot = Instantiate( slotTemplate );
				slot.Init( receivedItemsContent, slotTemplate.GetSize() );

				slots.Add( slot );
			}

			return slots;
		}

		/// <summary>
		/// Flies a copy of the card into the slot, while the shown card itself is hidden and reused
		/// for the next item. With instantly set there is no yield, so StartCoroutine runs this to
		/// the end at once and the copy is attached immediately.
		/// </summary>
		private IEnumerator MoveItemToReceivedList( InventoryItemCard itemCard, ItemSlot slot, bool instantly = false )
		{
			var card = Instantiate( itemCard );

			if ( !instantly )
			{
				card.transform.SetParent( itemCard.transform.parent );
				card.transform.localPosition = itemCard.transform.localPosition;
				card.transform.localScale = Vector3.one;
				card.transform.SetLocalZ( 0f );
				itemCard.gameObject.SetActive( false );

				// Uses the world position because DOMove tweens in world space; the copy shrinks
				// to 70% while travelling for receiveToListDuration.
				Vector3 endPosition = slot.rectTransform.position;

				var moveAnimation = DOTween.Sequence();
				moveAnimation.Append( card.transform.DOScale( Vector3.one * 0.7f, receiveToListDuration ).SetEase( Ease.Linear ) );
				moveAnimation.Join( card.transform.DOMove( endPosition, receiveToListDuration ).SetEase( Ease.Linear ) );
				moveAnimation.SetUpdate( true );

				yield return moveAnimation.WaitForCompletion();
			}

			slot.AttachChild( card.transform );
		}

		public void ForceShowAll()
		{
			// Starts the receiving coroutine if it is not already running, then schedules the
			// skip.
			SetStep( ContainerReceivingStep.Receiving );
			OnSkip();
		}

		private void ResetAnimation()
		{
			if ( m_animationWaiting != null )
			{
				m_animationWaiting.Kill( false );
				m_animationWaiting = null;
			}

			if ( m_animationOpening != null )
			{
				m_animationOpening.Kill( false );
				m_animationOpening = null;
			}

			if ( closedContainer != null )
			{
				closedContainer.ResetPRS();
				closedContainer.gameObject.SetActive( false );
			}

			// Opening fades the image to zero, so its alpha is restored here for the next Link.
			m_closedContainerImage.SetAlpha( 1f );
			m_receivedItemsCanvasGroup.alpha = 0f;
			UIUtils.SetActive( emptyBadge, false );
			UIUtils.SetActive( skipReceivingButton, false );
			SetTemplateCardActive( false );
		}

		private void SetTemplateCardActive( bool value )
		{
			itemCard.SetActive( value );
		}

		/// <summary>
		/// Only one tracked clip plays at a time; for example, the looping waiting clip stops when
		/// the opening clip starts. The punch sounds of the waiting loop are not tracked here.
		/// </summary>
		private void PlaySound( AudioClip clip, bool loop = false )
		{
			if ( m_audioSource != null )
			{
				m_audioSource.Stop();
			}

			m_audioSource = SoundFxManager.PlayUI( clip, loop );
		}

		/// <summary>
		/// Ends the receiving coroutine and places what remains. Every pooled item is granted, and
		/// each one goes into the next free slot from m_currentSlot onward.
		/// </summary>
		private void CompleteReceiving()
		{
			TimeController.EndCoroutine( m_receivingCoroutine );

			UIUtils.SetActive( skipReceivingButton, false );

			m_cardTemplateAnimator.Reset();

			foreach ( InventoryItem item in m_poolInventoryItems )
			{
				if ( item != null )
				{
					itemCard.gameObject.SetActive( true );
					itemCard.Set( item );
					Inventory.instance.Add( item, instantly: true, fireAddedCallbacks: true );

					ItemSlot slot = null;
					do
					{
						// The search advances past occupied slots. When the slots run out, for
						// example in a single-item container where m_slots is empty, the item is
						// granted without a copy in the list.
						if ( m_currentSlot <= m_slots.Count )
						{
							slot = m_slots[ m_currentSlot - 1 ];
							m_currentSlot++;
						}
						else
						{
							break;
						}
					}
					while ( slot == null || !slot.isFree );

					if ( slot != null )
					{
						StartCoroutine( MoveItemToReceivedList( itemCard, slot, instantly: true ) );
					}
				}
			}

			m_poolInventoryItems.Clear();

			// Ends the sequence the same way normal completion does, raising ContainerOpenedEvent
			// even when a single-item container is skipped this way.
			Received();
		}

		public void OnSkip()
		{
			// Completion is deferred through CoroutineUtilities.CallOnNextFrame on TimeController
			// rather than run inline.
			TimeController.RunCoroutine( CoroutineUtilities.CallOnNextFrame( CompleteReceiving ) );
		}
	}
