/// <summary>
/// What a card tile shows. NotOwned is Unavailable under the name CardControl checks: a card the
/// player does not own yet (CardsPanel fills the locked cards with Unavailable), drawn in grayscale.
/// </summary>
public enum CardControlStatus { Deck, Collection, Unavailable, NotOwned = Unavailable }

/// <summary>
/// Which buttons a card tile shows: none (Default), the collection or deck buttons of a selected
/// tile, the replace button during a deck exchange, or the buy button of a card on sale.
/// </summary>
public enum CardControlViewState { Default, Collection, Deck, Exchange, OnSale }
